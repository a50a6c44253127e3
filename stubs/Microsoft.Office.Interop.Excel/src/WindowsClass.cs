// Stand-in for the window collection of an Excel workbook (Microsoft.Office.Interop.Excel). Excel
// is a host program and cannot run here; this class keeps the workbook's windows in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Windows"/>.
    /// </summary>
    public class WindowsClass : Windows
    {
        private readonly List<WindowClass> windows;

        internal WindowsClass(IEnumerable<WindowClass> windows)
        {
            this.windows = windows.ToList();
        }

        /// <inheritdoc />
        public Window this[object Index] => this.windows[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1];

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.windows.GetEnumerator();
        }
    }
}
