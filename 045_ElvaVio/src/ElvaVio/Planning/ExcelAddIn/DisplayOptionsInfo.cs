/*
 * Mutable holder that groups what a display-options view works with: the view state, the sheet
 * type and instance, the chosen version with its version tree, the periods, and the current,
 * highest and lowest stratum. It has no logic of its own.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using System.Collections.Generic;
using Period = ElvaVio.Planning.Client.Period;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class DisplayOptionsInfo
    {
        public ViewState ViewState { get; set; }

        public Version Version { get; set; }

        public APSheetType SheetType { get; set; }

        public ElvaVio.Common.Instance Instance { get; set; }

        public IEnumerable<Version> VersionsTree { get; set; }

        public IEnumerable<Period> Periods { get; set; }

        public Stratum Stratum { get; set; }

        public Stratum HighestStratum { get; set; }

        public Stratum LowestStratum { get; set; }
    }
}
