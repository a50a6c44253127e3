using System;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// The XmlEnum attributes make each value serialize as its number, so the numbers must not
    /// change.
    /// </summary>
    [Serializable]
    public enum ContextType
    {
        [XmlEnum("0")]
        Default = 0,
        [XmlEnum("1")]
        BeginningBalance = 1,
        [XmlEnum("2")]
        Qtd = 2,
        [XmlEnum("3")]
        QtdBeginningBalance =3,
        [XmlEnum("4")]
        Ytd = 4,
        [XmlEnum("5")]
        YtdBeginningBalance = 5
    }
}

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Used only to hold BalanceTypeEnum.
    /// </summary>
    public static class Calendar
    {
        public enum BalanceTypeEnum { Movement, BeginningBalance, Snapshot, None }
    }
}

namespace Jalvono.MAX.Common.Data
{
    // The value is saved in the server database. Do not change.
    public enum DrillDownSuppressionTypes
    {
        AllowAll = 0,
        SuppressAll,
        SuppressLAL,
        SuppressTransaction,
        SuppressLALAndTransaction,
        None
    }

    /// <summary>
    /// Serializes as "0" and "1", which are fixed by the XmlEnum attributes.
    /// </summary>
    [Serializable]
    public enum DefaultCurrencyType
    {
        [XmlEnum("0")]
        UseCorporateCurrency = 0,
        [XmlEnum("1")]
        UseLevelCurrency = 1
    }

    // The type of the folio export.
    public enum FolioExportFormat
    {
        Word,
        HTML,
        RenderedHTML,   // The Same as HTML expect for using 'Word' CSS style sheet.
        PrintedHTML
    }

    // This enum contains enumerations used for setting and retrieving only one-byte attributes associated
    // with a data element, i.e., Drill Down Suppression, Summary Element, etc.
    // DO NOT CHANGE THE VALUE SINCE IT IS STORED IN THE DATABASE.
    public enum AttributeValueType
    {
        Undefined,
        Yes,
        No
    }

    // Excel highlight stage.
    public enum HighlightStage
    {
        /// <summary>
        ///   Have not started any highlight activities.
        /// </summary>
        HighlightStageNotStarted,

        HighlightStageLocatingRegions,

        HighlightStageAnalyzingContent,

        HighlightStageApplyingHighlighting,

        HighlightStageCompleted,
    }
}
