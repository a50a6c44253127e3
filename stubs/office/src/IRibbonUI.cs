// Stand-in for the Office shared library's IRibbonUI interface (office.dll, namespace
// Microsoft.Office.Core). Office hands it to the custom UI's onLoad callback.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The loaded custom UI, through which an add-in asks Office to query its callbacks again.
    /// </summary>
    public interface IRibbonUI
    {
        /// <summary>
        /// Makes Office query the callbacks of every control of the custom UI again.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Makes Office query the callbacks of the control with the provided id again.
        /// </summary>
        /// <param name="ControlID">The id of the control.</param>
        void InvalidateControl(string ControlID);
    }
}
