/*
 * Base for request types, holding only a Timeout whose unit this code doesn't fix.
 */
namespace ElvaVio.Reporting.DataAdapter
{
    public abstract class Request
    {
        public int Timeout { get; set; }
    }
}
