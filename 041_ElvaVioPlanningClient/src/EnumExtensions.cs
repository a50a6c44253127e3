/*
 * Converts planning enums to and from the short strings used on the wire. Each FromStringValue is
 * an extension whose receiver value is ignored: the result depends only on the string, which is
 * matched exactly and case-sensitively, and null or any unlisted text gives None. Each
 * ToStringValue maps back, and None or any unlisted value gives an empty string, which reads back
 * as None. Every listed pair therefore round-trips, None included.
 */
using System;

namespace ElvaVio.Planning.Client
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Because the receiver is ignored, ComplexType.Timespan.FromStringValue("ptd") still gives
        /// PeriodToDate, while "PTD" or "" give None.
        /// </summary>
        public static ComplexType FromStringValue(this ComplexType type, string value)
        {
            switch (value)
            {
                case "timespan":
                    return ComplexType.Timespan;

                case "ptd":
                    return ComplexType.PeriodToDate;

                default:
                    return ComplexType.None;
            }
        }

        /// <summary>
        /// Timespan gives "timespan" and PeriodToDate "ptd", the inverse of the method above; None
        /// gives an empty string.
        /// </summary>
        public static string ToStringValue(this ComplexType type)
        {
            switch (type)
            {
                case ComplexType.Timespan:
                    return "timespan";

                case ComplexType.PeriodToDate:
                    return "ptd";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Ten short codes, one per element type. "aAttr", "dAttr" and "lAttr" give the account,
        /// dimension and level attribute kinds, and "ccal" gives CustomCalculatedCalendarType. Case
        /// matters, so "Acct" or "ACCT" give None.
        /// </summary>
        public static ElementType FromStringValue(this ElementType type, string value)
        {
            switch (value)
            {
                case "acct":
                    return ElementType.Account;

                case "aAttr":
                    return ElementType.AccountAttribute;

                case "cur":
                    return ElementType.Currency;

                case "dim":
                    return ElementType.Dimension;

                case "dAttr":
                    return ElementType.DimensionAttribute;

                case "lvl":
                    return ElementType.Level;

                case "lAttr":
                    return ElementType.LevelAttribute;

                case "time":
                    return ElementType.Time;

                case "ver":
                    return ElementType.Version;

                case "ccal":
                    return ElementType.CustomCalculatedCalendarType;

                default:
                    return ElementType.None;
            }
        }

        /// <summary>
        /// Mirrors the method above, so ElementType.Level gives "lvl" and "lvl" reads back as
        /// Level. Any value outside the ten, including None, gives an empty string.
        /// </summary>
        public static string ToStringValue(this ElementType type)
        {
            switch (type)
            {
                case ElementType.Account:
                    return "acct";

                case ElementType.AccountAttribute:
                    return "aAttr";

                case ElementType.Currency:
                    return "cur";

                case ElementType.Dimension:
                    return "dim";

                case ElementType.DimensionAttribute:
                    return "dAttr";

                case ElementType.Level:
                    return "lvl";

                case ElementType.LevelAttribute:
                    return "lAttr";

                case ElementType.Time:
                    return "time";

                case ElementType.Version:
                    return "ver";

                case ElementType.CustomCalculatedCalendarType:
                    return "ccal";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Single upper-case letters: "R" gives RollupOrLeaf, "U" Uncategorized, "C"
        /// MyImmediateChildren and "E" Elimination. A lower-case "r" or a longer string such as
        /// "RU" gives None.
        /// </summary>
        public static RollupMode FromStringValue(this RollupMode mode, string value)
        {
            switch (value)
            {
                case "R":
                    return RollupMode.RollupOrLeaf;

                case "U":
                    return RollupMode.Uncategorized;

                case "C":
                    return RollupMode.MyImmediateChildren;

                case "E":
                    return RollupMode.Elimination;

                default:
                    return RollupMode.None;
            }
        }

        /// <summary>
        /// Inverse of the method above; None gives an empty string rather than a letter, so an
        /// unset mode writes nothing readable as a mode.
        /// </summary>
        public static string ToStringValue(this RollupMode mode)
        {
            switch (mode)
            {
                case RollupMode.RollupOrLeaf:
                    return "R";

                case RollupMode.Uncategorized:
                    return "U";

                case RollupMode.MyImmediateChildren:
                    return "C";

                case RollupMode.Elimination:
                    return "E";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the exact lower-case words match, so "True", "TRUE" or "1" give None rather than
        /// True.
        /// </summary>
        public static TrueFalse FromStringValue(this TrueFalse trueFalse, string value)
        {
            switch (value)
            {
                case "false":
                    return TrueFalse.False;

                case "true":
                    return TrueFalse.True;

                default:
                    return TrueFalse.None;
            }
        }

        /// <summary>
        /// Writes "true" or "false"; None gives an empty string, which the method above reads back
        /// as None.
        /// </summary>
        public static string ToStringValue(this TrueFalse  type)
        {
            switch (type)
            {
                case TrueFalse.True:
                    return "true";

                case TrueFalse.False:
                    return "false";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matches "all", "single", "input" and "current" in lower case only; "All" gives None.
        /// </summary>
        public static VersionOption FromStringValue(this VersionOption versionType, string value)
        {
            switch (value)
            {
                case "all":
                    return VersionOption.All;

                case "single":
                    return VersionOption.Single;

                case "input":
                    return VersionOption.Input;

                case "current":
                    return VersionOption.Current;

                default:
                    return VersionOption.None;
            }
        }

        /// <summary>
        /// Inverse of the method above, so Current gives "current" and Single gives "single".
        /// </summary>
        public static string ToStringValue(this VersionOption type)
        {
            switch (type)
            {
                case VersionOption.All:
                    return "all";

                case VersionOption.Single:
                    return "single";

                case VersionOption.Input:
                    return "input";

                case VersionOption.Current:
                    return "current";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matches the eleven upper-case version type names, such as "JOURNAL_ENTRY" for
        /// JournalEntry and "VERSION_FOLDER" for Folder. "planning" in lower case gives None.
        /// </summary>
        public static VersionType FromStringValue(this VersionType versionType, string value)
        {
            switch (value)
            {
                case "ACTUALS":
                    return VersionType.Actuals;

                case "JOURNAL_ENTRY":
                    return VersionType.JournalEntry;

                case "PLANNING":
                    return VersionType.Planning;

                case "VERSION_FOLDER":
                    return VersionType.Folder;

                case "SCENARIO":
                    return VersionType.Scenario;

                case "DELTA":
                    return VersionType.Delta;

                case "ADJUSTMENTS":
                    return VersionType.Adjustments;

                case "FREEFORM":
                    return VersionType.Freeform;

                case "VIEW":
                    return VersionType.View;

                case "HEADER":
                    return VersionType.Header;

                case "WORKING_SANDBOX":
                    return VersionType.WORKING_SANDBOX;

                default:
                    return VersionType.None;
            }
        }

        /// <summary>
        /// Inverse of the method above, so Folder is written as "VERSION_FOLDER", not "FOLDER", and
        /// WORKING_SANDBOX as "WORKING_SANDBOX".
        /// </summary>
        public static string ToStringValue(this VersionType type)
        {
            switch (type)
            {
                case VersionType.Actuals:
                    return "ACTUALS";

                case VersionType.JournalEntry:
                    return "JOURNAL_ENTRY";

                case VersionType.Planning:
                    return "PLANNING";

                case VersionType.Folder:
                    return "VERSION_FOLDER";

                case VersionType.Scenario:
                    return "SCENARIO";

                case VersionType.Delta:
                    return "DELTA";

                case VersionType.Adjustments:
                    return "ADJUSTMENTS";

                case VersionType.Freeform:
                    return "FREEFORM";

                case VersionType.View:
                    return "VIEW";

                case VersionType.Header:
                    return "HEADER";

                case VersionType.WORKING_SANDBOX:
                    return "WORKING_SANDBOX";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses digits, not words: "1" gives Yes and "0" gives No, while "yes", "true" or " 1" with
        /// a space give None.
        /// </summary>
        public static YesNo FromStringValue(this YesNo yesNo, string value)
        {
            switch (value)
            {
                case "0":
                    return YesNo.No;

                case "1":
                    return YesNo.Yes;

                default:
                    return YesNo.None;
            }
        }

        /// <summary>
        /// Yes gives "1" and No gives "0"; None gives an empty string, so a None flag produces no
        /// digit.
        /// </summary>
        public static string ToStringValue(this YesNo type)
        {
            switch (type)
            {
                case YesNo.Yes:
                    return "1";

                case YesNo.No:
                    return "0";

                default:
                    return string.Empty;
            }
        }
    }
}
