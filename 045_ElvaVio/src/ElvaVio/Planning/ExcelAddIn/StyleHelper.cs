using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Collects style runs of a planning sheet and applies them grouped by look: the cells of all
    /// runs that look the same are styled in one call.
    /// </summary>
    internal class StyleHelper
    {
        private readonly AdaptiveSheet sheet;
        private readonly StyleOptions styleOptions;
        private readonly Dictionary<Styles, List<Styles>> stylesByLook = new Dictionary<Styles, List<Styles>>();

        public StyleHelper(AdaptiveSheet sheet, StyleOptions styleOptions)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.styleOptions = styleOptions;
        }

        /// <summary>
        /// Adds a run; runs that look the same (see <see cref="Styles.same"/>) are grouped.
        /// </summary>
        public void AddToLookup(Styles style)
        {
            if (style == null)
            {
                throw new ArgumentNullException(nameof(style));
            }

            if (!stylesByLook.TryGetValue(style, out var runs))
            {
                runs = new List<Styles>();
                stylesByLook.Add(style, runs);
            }

            runs.Add(style);
        }

        /// <summary>
        /// Styles the cells of every group and forgets the runs.
        /// </summary>
        public void ApplyStyleRanges()
        {
            Excel.Worksheet worksheet = sheet.m_Sheet;
            Excel.Application application = worksheet.Application;
            foreach (var group in stylesByLook)
            {
                Excel.Range range = null;
                foreach (Styles run in group.Value)
                {
                    int endRow = Math.Max(run.xlEndRow, run.xlStartRow);
                    Excel.Range runRange = worksheet.Range[worksheet.Cells[run.xlStartRow, run.xlStartCol], worksheet.Cells[endRow, run.xlEndCol]];
                    range = range == null ? runRange : application.Union(range, runRange);
                }

                if (range != null)
                {
                    Styles.applyStyle(range, group.Key, styleOptions);
                }
            }

            stylesByLook.Clear();
        }
    }
}
