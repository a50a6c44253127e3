using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Properties object representing the combined state of both row, column and cell properties at a given coordinate
    /// </summary>
    public class CombinedProperties
    {
        /// <summary>
        /// Report criteria from the user default
        /// </summary>
        public ReportCriteria UserDefaultCriteria { get; }

        /// <summary>
        /// Report criteria from the book
        /// </summary>
        public ReportCriteria BookCriteria { get; }

        /// <summary>
        /// Report criteria from the sheet
        /// </summary>
        public ReportCriteria SheetCriteria { get; }



        /// <summary>
        /// COLUMN properties object
        /// </summary>
        public CoordinateProperties ColumnProperties { get; }

        /// <summary>
        /// CELL properties object
        /// </summary>
        public CoordinateProperties CellProperties { get; }

        /// <summary>
        /// ROW properties object
        /// </summary>
        public CoordinateProperties RowProperties { get; }

        /// <summary>
        /// Combined properties object
        /// </summary>
        public CoordinateProperties Properties { get; }

        /// <summary>
        /// Cell Address
        /// </summary>
        public CellAddress CellAddress { get; }


        /// <summary>
        /// True only when row and column both carry element sets that share at least one type,
        /// meaning the two axes overlap.
        /// </summary>
        public bool HasRowOverrides { get; }

        /// <summary>
        /// True when exactly one of row, column and cell properties is present; for example a row
        /// alone gives 1 + 0 + 0 = 1.
        /// </summary>
        public bool HasSingleCoordinateProperties
        {
            get
            {
                return Convert.ToInt32(RowProperties != null) +
                       Convert.ToInt32(ColumnProperties != null) +
                       Convert.ToInt32(CellProperties != null)
                   == 1;
            }
        }

        internal CombinedProperties(
            CellAddress cellAddress,
            CoordinateProperties cellProperties,
            CoordinateProperties rowProperties,
            CoordinateProperties columnProperties,
            CoordinateProperties combinedProperties,
            ReportCriteria sheetCriteria,
            ReportCriteria userDefaultCriteria,
            ReportCriteria bookCriteria)
        {
            // The combined properties are the only required part; cell, row, column and the three
            // criteria levels may each be null.
            Properties = combinedProperties ?? throw new ArgumentNullException(nameof(combinedProperties));
            CellAddress = cellAddress;
            RowProperties = rowProperties;
            ColumnProperties = columnProperties;
            CellProperties = cellProperties;
            UserDefaultCriteria = userDefaultCriteria;
            BookCriteria = bookCriteria;
            SheetCriteria = sheetCriteria;

            // Overlap can only be tested when both axes exist; otherwise HasRowOverrides stays
            // false.
            if (RowProperties != null && ColumnProperties != null)
            {
                HasRowOverrides = (RowProperties.Criteria?.HasElementSets == true && ColumnProperties.Criteria?.HasElementSets == true) &&
                                  RowProperties.Criteria.HasTypesInCommonWith(ColumnProperties.Criteria);
            }

        }
    }
}
