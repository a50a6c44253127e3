/*
 * Describes one grid column. Its kind, display type, name, value, comparison version and boolean
 * status are fixed when it is built, and IsContra is set by one overload. Width, id, editability
 * and account-or-level status are assigned later through setters. Only the private fields _type
 * and _name carry JsonProperty, which makes Newtonsoft include them even though they are private.
 * Every constructor chains down to the six-argument one.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Planning.Client.ExcelPlanning;
using Newtonsoft.Json;

namespace SheetBeans
{
    // used to serialize to JSON, so capitals first letter
    public class Header
    {
        [JsonProperty]
        private readonly ColType _type;
        public ColType type => _type;

        public ElvaVio.OfficeConnect.Planning.Sheets.DisplayAsType DataType { get; private set; }
        [JsonProperty]
        private string _name;
        private string _value;
        private string _width;
        private string _id;
        public string name => _name;
        public string id => _id;

        public void setId(string id)
        {
            _id = id;
        }
        public string value => _value;

        public string width => _width;
        public void setWidth(string width)
        {
            _width = width;
        }
        public bool isEditable
        {
            get
            {
                return m_isEditable;
            }
            set
            {
                m_isEditable = value;
            }
        }
        public bool isAccountOrLevel => m_isAccountOrLevel;

        public void setIsAccountOrLevel(bool isAccountOrLevel)
        {
            m_isAccountOrLevel = isAccountOrLevel;
        }

        /// <summary>
        /// The last three members are aliases: desc shares the value of accountorplan, and ACCOUNT
        /// and TIMESPAN share the value of gridCell. Equality checks cannot tell them apart, and
        /// ToString gives one name for each shared value.
        /// </summary>
        public enum ColType
        {
            /// <summary>
            /// As the first member it is 0, so a default ColType reads as accountorplan, which is
            /// also desc.
            /// </summary>
            accountorplan,
            gridCell,
            driver,
            dimension,
            initialBalance,
            timeRollup,
            initialValue,
            unknown,
            plan,
            staticLabel,
            measure,
            dimLeaf,
            dimRollup,
            /// <summary>
            /// input and INPUT differ only in case and hold distinct values.
            /// </summary>
            input,
            allocation,
            number,
            BLOCK,
            STAT_BLOCK,
            CUBE,
            INPUT,
            CHECKBOX,
            // Later names: an account's data cells (Cell Explorer) and the time span columns are
            // the grid cell columns; the description column (the row names, skipped by Add Split)
            // is the header column.
            desc = accountorplan,
            ACCOUNT = gridCell,
            TIMESPAN = gridCell
        }

        public void setIsEditable(bool isEditable)
        {
            m_isEditable = isEditable;
        }

        private bool m_isEditable;
        private bool m_isAccountOrLevel;
        public ComparisonVersion ComparisonVersion { get; }
        /// <summary>
        /// These flags start false and have internal setters, so only code in this assembly can
        /// change them after construction.
        /// </summary>
        public bool HasComparisonColumn { get; internal set; }
        public bool IsAttribute { get; internal set; }
        public bool IsRequired { get; internal set; }

        public bool IsContra { get; internal set; }
        public bool IsHiddenColumn { get; internal set; }

        public bool IsBoolean { get; }

        /// <summary>
        /// Width and id start null, and editability and account-or-level start false, until the
        /// setters run.
        /// </summary>
        public Header(ColType type, DisplayAsType dataType, string name, string value, ComparisonVersion comparisonVersion, bool isBoolean)
        {
            _type = type;
            DataType = dataType;
            _name = name;
            _value = value;
            m_isAccountOrLevel = false;
            ComparisonVersion = comparisonVersion;
            IsBoolean = isBoolean;
        }

        /// <summary>
        /// Sets IsContra after the chained constructor runs; every other overload leaves it false.
        /// </summary>
        public Header(ColType type, DisplayAsType dataType, string name, string value, ComparisonVersion comparisonVersion, bool isBoolean, bool isContra)
            : this(type, dataType, name, value, comparisonVersion, isBoolean)
        {
            IsContra = isContra;
        }

        public Header(ColType type, DisplayAsType dataType, string name, string value, ComparisonVersion comparisonVersion)
            : this(type, dataType, name, value, comparisonVersion, isBoolean: false)
        {
        }

        public Header(ColType type, DisplayAsType dataType, string name, string value, bool isBoolean)
            : this(type, dataType, name, value, comparisonVersion: null, isBoolean)
        {
        }

        /// <summary>
        /// Goes through the isBoolean overload, so comparisonVersion ends up null and isBoolean
        /// false.
        /// </summary>
        public Header(ColType type, DisplayAsType dataType, string name, string value)
            : this(type, dataType, name, value, isBoolean: false)
        {
        }
    }
}
