using System;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Provides extension methods for the <see cref="_Workbook"/> type.
    /// </summary>
    public static class WorkbookExtensionMethods
    {
        /// <summary>
        /// The index of workbook top level window.
        /// </summary>
        private const Int32 TopLevelWindowIndex = 1;
        /// <summary>
        /// Gets the window handle of the provided <see cref="_Workbook"/>.
        /// </summary>
        /// <param name="workbook">The <see cref="_Workbook"/>.</param>
        /// <returns>The window handle.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="workbook"/> cannot be <c>null</c>.</exception>
        public static Int32? GetWindowHandle(this _Workbook workbook)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            // Window indexes are 1-based in the Excel object model; index 1 is the workbook's
            // first window.
            dynamic topLevelWindow = workbook.Windows[TopLevelWindowIndex];
            // Hwnd is read through dynamic binding, so a missing member fails at run time, not
            // compile time.
            return topLevelWindow.Hwnd;
        }
    }
}
