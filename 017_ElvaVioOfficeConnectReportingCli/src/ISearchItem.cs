/*
 * Describes a search entry with a settable Id, a read-only name, description and selectability,
 * and a link to its parent entry.
 */
using ElvaVio.OfficeConnect.Reporting.Operations;
namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public interface ISearchItem
    {
        int Id { get; set; }

        string Name { get; }

        string Description { get; }

        bool IsSelectable { get; }

        ISearchItem Parent { get; }
    }
}
