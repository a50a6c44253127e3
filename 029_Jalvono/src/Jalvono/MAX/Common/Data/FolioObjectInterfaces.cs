using System;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Describes the kind of structural change made to a table. None means nothing changed.
    /// </summary>
    public enum ShiftTableType
    {
        TableRowsInsertAboveWord,
        TableRowsInsertBelowWord,
        TableColumnsInsertLeft,
        TableColumnsInsertRight,
        TableRowsDelete,
        TableColumnsDelete,
        TableRowsOrColumnsOrCellsDelete,
        TableDelete,
        None
    }

    // Used to provide a value for rounding.
    public enum RoundTo
    {
        /// <summary>
        /// Each value is the power of ten to round to, for example Thousands = 3 means 10^3 = 1000.
        /// None = -1 turns rounding off.
        /// </summary>
        None = -1,
        Ones = 0,
        Tens = 1,
        Hundreds = 2,
        Thousands = 3,
        TenThousands = 4,
        HundredThousands = 5,
        Millions = 6,
        TenMillions = 7,
        HundredMillions = 8,
        Billions = 9,
    }

    // SignificantDigits.
    public enum SignificantDigits
    {
        /// <summary>
        /// All = -1 keeps every digit. Any other value is the number of significant digits kept.
        /// </summary>
        All = -1,
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4
    }

    /// <summary>
    /// A folio's properties, criteria, result data and change flag.
    /// </summary>
    public interface IFolio
    {
        /// <summary>
        /// Simply gets or sets the folio properties.
        /// </summary>
        FolioProperties MyFolioProperties { get; set; }

        /// <summary>
        /// The folio result data that is originally populated by the engine.
        /// </summary>
        FolioResult FolioResultData { get; set; }

        ReportCriteria Criteria { get; set; }

        bool AreFiltersEnabled { get; set; }

        /// <summary>
        /// Simply gets or sets the owner folio.
        /// </summary>
        [XmlIgnore]
        NuggetInfo MyNuggetInfo { get; set; }

        bool FolioChanged { get; set; }

        /// <summary>
        /// Overrides the default "Equals" method.
        /// </summary>

        bool Equals(object obj);

        /// <summary>
        /// Overrides the default "GetHashCode" method.
        /// </summary>
        int GetHashCode();

    }

    // Designation to fit the Object's Type in the Object Info block below.  
    // Values can't or shouldn't change because the user settings depend on them in some
    // cases (all hopper's, for instance).
    public enum ObjectType
    {
        /// <summary>
        /// The numbers have gaps, so new members must take unused explicit values.
        /// </summary>
        None = 0,               // NONE if we don't need to refer to this type.
        Hopper = 1,
        Hierarchy = 2,
        Calendar = 3,
        LocalFolio = 4,
        DynamicFolio = 5,
        Category = 18,
        Folder = 21,
        WordFolio = 41,
        WordLocalFolio = 42
    }

    /// <summary>
    /// XML element names used when serializing folio data.
    /// </summary>
    internal static class XmlObjectNames
    {
        public const string CriteriaElementName = "criteria";
    }
}
