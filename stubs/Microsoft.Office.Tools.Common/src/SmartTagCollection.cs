// Stand-in for the SmartTagCollection of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Common). The runtime and its Office host cannot run here; smart tags
// show UI only, and the stand-in keeps none.
namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The smart tags of an add-in.
    /// </summary>
    public class SmartTagCollection
    {
    }
}
