// Stand-in for the Application interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; ApplicationClass
// is the in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application.
    /// </summary>
    public interface Application : _Application, AppEvents_Event
    {
    }
}
