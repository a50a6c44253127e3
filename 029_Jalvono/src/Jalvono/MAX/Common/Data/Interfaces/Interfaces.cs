/*
 * Declares small contracts shared across the data layer. INugget and IObjectInfoOwner both expose
 * a NuggetInfo under different property names. ILockableItem gathers the lock queries and identity
 * that ContentSection implements. INuggetFolioCacheFactory returns a cache for a category key, a
 * type name and a location. IExcelLinkingWordConversion turns an Aspose.Cells range into an
 * Aspose.Words table while carrying formatting state between calls.
 */
using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.Data.Folio;

using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.DataModel;
using Aspose.Words.Tables;
using Aspose.Cells;
using Aspose.Words;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace Jalvono.MAX.Common.Data.Interfaces
{
    /// <summary>
    /// Defines an object as being tagged with NuggetInfo
    /// </summary>
    public interface INugget
    {
        NuggetInfo Info { get; set; }
    }


    /// <summary>
    /// Defines an object as being tagged with NuggetInfo
    /// </summary>
    public interface IObjectInfoOwner
    {
        NuggetInfo MyNuggetInfo { get; set; }
    }

    /// <summary>
    /// Defines an object as being able to log status
    /// </summary>
    public interface IDisplayStatus
    {
        void SetStatus(string message);
    }

    /// <summary>
    /// Defines methods for lockable item.
    /// </summary>
    public interface ILockableItem
    {
        bool IsLocked();

        bool IsLockedBy(string userName);

        /// <summary>
        /// In ContentSection, true means the named user may not edit. IsLockedForEditByOtherUser is
        /// not its complement: both return true for a section locked by someone else.
        /// </summary>
        bool IsLockedForEdit(string userName);

        bool IsLockedForEditByOtherUser(string userName);

        bool IsUnavailableForEdit();

        ContentActivityInfo CurrentActivityInfo { get; set; }

        Guid RecId
        {
            get;
            set;
        }

        bool IsNewItem
        {
            get;
            set;
        }

        string Name
        {
            get;
            set;
        }
    }

    public interface INuggetFolioCacheFactory
    {
        NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, Location location);
    }

    public interface IExcelLinkingWordConversion
    {
        /// <summary>
        /// Reads a worksheet range from Aspose.Cells and uses the Word document's builder to
        /// produce the resulting Word table.
        /// </summary>
        Aspose.Words.Tables.Table GetDocumentPart(Worksheet excelWorksheet, Aspose.Cells.Range range, Aspose.Words.Document doc, DocumentBuilder builder);
        Dictionary<double, double> SpacesToDecrement { get; set; }
        string ApplyAccountingFormat(Aspose.Cells.Cell excelCell, double colWidth);
        bool FoundPercentageFormat { get; set; }
        string AlignDecimalsRegex { get; }
    }
}
