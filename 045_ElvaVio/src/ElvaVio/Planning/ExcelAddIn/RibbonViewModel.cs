/*
 * Holds the ribbon's current selections (version, level, sheets, assumption) and its flags, read
 * from the add-in and, when a sheet is supplied, from that adaptive sheet. The two-argument
 * constructor chains to the one-argument one, so OfflineMode always comes from the add-in and the
 * remaining values come from the sheet. SelectionsComplete then checks whether the selections are
 * enough to proceed.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    public class RibbonViewModel
    {
        public string VersionText { get; set; }
        public string LevelText { get; set; }
        public string SheetsText { get; set; }
        public string AssumptionText { get; set; }
        public bool PreserveFormatting { get;  }
        public bool OfflineMode { get; }

        /// <summary>
        /// Stays true when built from the add-in alone; the sheet constructor overwrites it with
        /// the sheet's setting.
        /// </summary>
        public bool GroupAccountsSetting { get; } = true;


        #region Construction

        public RibbonViewModel(ThisAddIn m_addIn)
        {
            if (m_addIn == null)
            {
                throw new System.ArgumentNullException("m_addIn");
            }

            OfflineMode = m_addIn.OfflineMode;

        }
        public RibbonViewModel(ThisAddIn m_addIn, AdaptiveSheet sheet)
        : this(m_addIn)
        {
            if (sheet == null)
            {
                throw new System.ArgumentNullException("sheet");
            }

            VersionText = sheet.theSelectedVersion;
            LevelText = sheet.theSelectedLevel;
            SheetsText = sheet.theSelectedSheet;
            GroupAccountsSetting = sheet.groupAccountsSetting;
            PreserveFormatting = sheet.preserveFormatting;
            AssumptionText = sheet.theSelectedAssumption;

        }
        #endregion

        /// <summary>
        /// A version is always required; "-1" is treated the same as empty for sheets, level and
        /// assumption.
        /// </summary>
        public bool SelectionsComplete()
        {
            if (string.IsNullOrEmpty(VersionText))
            {
                return false;
            }

            // With no sheet chosen, an assumption must be chosen instead of a level, e.g.
            // SheetsText "-1" with AssumptionText "A" gives true whatever LevelText holds.
            if (string.IsNullOrEmpty(SheetsText) || SheetsText.Equals("-1", System.StringComparison.Ordinal))
            {
                return !string.IsNullOrEmpty(AssumptionText) && !AssumptionText.Equals("-1", System.StringComparison.Ordinal);
            }
            else
            {
                return !string.IsNullOrEmpty(LevelText) && !LevelText.Equals("-1", System.StringComparison.Ordinal);
            }
        }

        public enum ATTRIBUTE_KEYS
        {
            VERSION,
            LEVEL,
            LEVEL_ID_KEY,
            SHEETS,
            SHEETID,
            SERVER,
            GROUPTIME,
            GROUPACCOUNTS,
            PRESERVEFORMATTING,
            ASSUMPTION,
            HIDEFORMULAS,
            OFFLINEMODE,
            ACCOUNT,
            VIEWBYMODE,
            INSTANCECODE
        };

    }
}
