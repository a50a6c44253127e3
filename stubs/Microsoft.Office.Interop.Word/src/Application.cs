// Stand-in for the Application interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ApplicationClass is
// the in-memory implementation.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The Word application.
    /// </summary>
    public interface Application : _Application, ApplicationEvents4_Event
    {
    }
}
