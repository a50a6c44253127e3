/*
 * Keeps a worksheet's content ID as a GUID in one named custom property of that sheet. It reads,
 * writes and removes the ID through a WorksheetPropertiesClient built over the sheet's
 * CustomProperties.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Strongly-typed wrapper for reading and writing the sheet content ID from Excel's CustomProperties.
    /// </summary>
    internal class SheetPropertyContentId : ISheetContentId
    {
        #region const
        /// <summary>
        /// Get, Set and Remove all use this single property name.
        /// </summary>
        private const string CustomXmlPartIdPropertyName = "AdaptiveCustomXmlPartId";
        #endregion

        private readonly WorksheetPropertiesClient worksheetPropertiesClient;

        /// <summary>
        /// Always false, so Set and Remove are open to callers.
        /// </summary>
        public bool IsReadOnly => false;

        public SheetPropertyContentId(Excel.CustomProperties customProperties)
        {
            if (customProperties == null) throw new ArgumentNullException(nameof(customProperties));

            worksheetPropertiesClient = new WorksheetPropertiesClient(customProperties);
        }

        /// <summary>
        /// The property is read as a Guid by WorksheetPropertiesClient; its behaviour when the
        /// property is absent is left to that class.
        /// </summary>
        public Guid Get()
        {
            return worksheetPropertiesClient.GetValue<Guid>(CustomXmlPartIdPropertyName);
        }

        public void Remove()
        {
            worksheetPropertiesClient.RemoveProperty(CustomXmlPartIdPropertyName);
        }

        public void Set(Guid id)
        {
            worksheetPropertiesClient.SetValue(CustomXmlPartIdPropertyName, id);
        }
    }
}
