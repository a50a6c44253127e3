using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Operations for accessing the report identifier, which is usually stored in an extended sheet property but can also be stored in other repositories.
    /// </summary>
    internal interface ISheetContentId
    {
        /// <summary>
        /// Gets a value indicating whether the sheet content identifier is read only
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Get the Content Id.
        /// </summary>
        /// <returns>Returns an identifier.</returns>
        Guid Get();

        /// <summary>
        /// Sets the Sheet Content id.
        /// </summary>
        /// <param name="id">Identifier to set.</param>
        void Set(Guid id);

        /// <summary>
        /// Removes the sheet Content Id.
        /// </summary>
        void Remove();
    }
}
