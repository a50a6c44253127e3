// Stand-in for the Office shared library's IRibbonControl interface (office.dll, namespace
// Microsoft.Office.Core). Office hands it to each ribbon callback; a host example implements it to
// call the callbacks as Office would.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The ribbon or context menu control that raised a callback.
    /// </summary>
    public interface IRibbonControl
    {
        /// <summary>
        /// Gets the id of the control, as written in the custom UI XML.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the window the control belongs to.
        /// </summary>
        object Context { get; }

        /// <summary>
        /// Gets the tag written on the control in the custom UI XML.
        /// </summary>
        string Tag { get; }
    }
}
