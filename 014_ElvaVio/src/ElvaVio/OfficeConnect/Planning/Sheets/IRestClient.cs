/*
 * Describes a request by content type, endpoint, method and post data. Both MakeRequest overloads
 * take a timeout and return a string.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public interface IRestClient
    {
        string ContentType { get; set; }
        string EndPoint { get; set; }
        string Method { get; set; }
        string PostData { get; set; }

        string MakeRequest(int timeout);
        string MakeRequest(string parameters, int timeout);
    }
}
