/*
 * Builds the object tree that XmlSerializer writes as a "call" element. Call's constructor
 * assembles the tree. It wraps the credential with the instance code and creates the nested
 * CallVersion, Sheet, Format and Filters objects from plain arguments. It takes the optional
 * dimensions and Params objects as given and keeps the request JSON in a CDATA-wrapped element.
 * Flags are stored as attribute strings made by XmlConvert, except in Params, which uses 0/1
 * integers. Utf8StringWriter is a string target that reports UTF-8, so XML written into it
 * declares that encoding.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using ElvaVio.Connection;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.Client.ExcelPlanning;

    public class Sheet
    {
        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public string serial;

        [XmlAttribute]
        public string requesttype;

        [XmlAttribute]
        public string usewebsheetapi;

        [XmlAttribute]
        public string tickleOnly;

        public Sheet(string id, string serial, string rt, bool api, bool tickleOnly)
        {
            this.id = id;
            this.serial = serial;
            this.requesttype = rt;
            // XmlConvert gives lowercase "true"/"false", as XML expects, where bool.ToString would
            // give "True"/"False".
            this.usewebsheetapi = XmlConvert.ToString(api);
            this.tickleOnly = XmlConvert.ToString(tickleOnly);
        }

        private Sheet()
        {
        }
    }

    public class Format
    {
        [XmlAttribute]
        public string useInternalCodes;

        [XmlAttribute]
        public string includeUnmappedItems;

        private Format()
        {
        }

        public Format(bool uic, bool iui)
        {
            this.useInternalCodes = XmlConvert.ToString(uic);
            this.includeUnmappedItems = XmlConvert.ToString(iui);
        }
    }

    public class Filters
    {
        [XmlArray("levels")]
        [XmlArrayItem(typeof(LevelFilter), ElementName = "level")]
        public List<LevelFilter> levels;

        public Filters(IEnumerable<LevelFilter> levels)
        {
            // A null sequence stays null. Any other sequence is copied into a new list, so later
            // changes to the caller's enumerable do not reach the serialized filters.
            this.levels = levels != null ? levels.ToList() : null;
        }

        private Filters()
        {
        }
    }

    public class Params
    {
        [XmlAttribute("timeId")]
        public int TimeId { get; set; }

        [XmlAttribute]
        public string acctId;

        [XmlAttribute]
        public string levelId;

        [XmlAttribute]
        public string versionId;

        [XmlAttribute]
        public string locale;

        [XmlAttribute]
        public int levelRollup;

        [XmlAttribute]
        public string splitId;

        [XmlAttribute]
        public int useRollup;

        private Params()
        {
        }
        /// <summary>
        /// Maps a cell-explorer request into attributes. The two rollup booleans become 1 or 0, so
        /// LevelRollup true gives levelRollup="1".
        /// </summary>
        public Params(CellExplorerParams cellExplorerParams, string locale)
        {
            if (cellExplorerParams == null)
            {
                throw new System.ArgumentNullException(nameof(cellExplorerParams));
            }

            this.acctId = cellExplorerParams.AccountId;
            this.levelId = cellExplorerParams.LevelId;
            this.versionId = cellExplorerParams.VersionId;
            // The column number of the explored cell is sent as the time id.
            this.TimeId = cellExplorerParams.ColNumber;
            this.locale = locale;
            this.levelRollup = cellExplorerParams.LevelRollup ? 1 : 0;
            this.splitId = cellExplorerParams.SplitId;
            this.useRollup = cellExplorerParams.UseRollup ? 1 : 0;
        }

        /// <summary>
        /// Stores every value exactly as passed. Unlike the other constructor, it does no null
        /// check and no boolean conversion.
        /// </summary>
        public Params(string acctId, string levelId, string versionId, int timeId, string  locale, int levelRollup, string splitId, int useRollup)
        {
            this.acctId = acctId;
            this.levelId = levelId;
            this.versionId = versionId;
            this.TimeId = timeId;
            this.locale = locale;
            this.levelRollup = levelRollup;
            this.splitId = splitId;
            this.useRollup = useRollup;
        }
    }

    [XmlRootAttribute("call", Namespace="", IsNullable=false)]
    public class Call
    {
        [XmlAttribute]
        public string method;

        [XmlAttribute]
        public string callerName;

        public Credential credentials;

        [XmlElement("params")]
        public Params Params;

        [XmlElement("version")]
        public CallVersion Version;

        public Sheet sheet;

        public Format format;

        public Filters filters;

        [XmlArray("dimensions")]
        [XmlArrayItem("dimension")]
        public Collection<CellExplorerDimension> dimensions;

        /// <summary>
        /// Holds the raw JSON text. It is excluded from serialization so that the JSON appears only
        /// once, through MyStringCDATA.
        /// </summary>
        [XmlIgnore]
        public string cdata { get; set; }

        [XmlElement("requestJSON")]
        public XmlCDataSection MyStringCDATA
        {
            // Each read makes a fresh XmlDocument only to create a CDATA section around cdata. The
            // JSON is therefore written unescaped inside the requestJSON element.
            get { XmlDocument doc = new XmlDocument(); return doc.CreateCDataSection(this.cdata); }
            // On deserialization, the section's text goes back into cdata, and a null section
            // gives null.
            set { this.cdata = value == null ? null : value.Value; }
        }

        /// <summary>
        /// Only instanceCode is checked for null. The other arguments are stored or wrapped as
        /// given. With the defaults, the JSON is empty, internal codes are used, unmapped items are
        /// excluded, and Filters holds a null level list.
        /// </summary>
        public Call(string method, string callerName, ICredential credential, string serial, bool tickleOnly, string instanceCode, string sheetId, string requestType, bool useWebSheetService, string versionId, bool versionDefault = false,
            string json = "", bool useInternalCodes = true, bool includeUnmappedItems = false, IEnumerable<LevelFilter> levels = null, Collection<CellExplorerDimension> dimensions = null, Params parameters = null)
        {
            if (instanceCode == null)
            {
                throw new System.ArgumentNullException(nameof(instanceCode));
            }

            this.method = method;
            this.callerName = callerName;

            this.credentials = new Credential(credential, new InstanceInfo(instanceCode));
            // The default flag is stored as an XmlConvert string, the same way Sheet stores its
            // flags.
            this.Version = new CallVersion(versionId, XmlConvert.ToString(versionDefault));
            this.sheet = new Sheet(sheetId, serial, requestType, useWebSheetService, tickleOnly);
            this.cdata = json;
            this.format = new Format(useInternalCodes, includeUnmappedItems);
            this.filters = new Filters(levels);
            this.dimensions = dimensions;
            // A null parameters value is kept. XmlSerializer then leaves out the params element,
            // as it does for a null dimensions collection.
            this.Params = parameters;
        }

        private Call()
        {
        }

        public class CallVersion
        {
            [XmlAttribute]
            public string id;

            [XmlAttribute]
            public string isDefault;

            public CallVersion(string id, string isd)
            {
                this.id = id;
                this.isDefault = isd;
            }

            private CallVersion()
            { }
        }
    }

    public sealed class Utf8StringWriter : System.IO.StringWriter
    {
        /// <summary>
        /// InvariantCulture makes any culture-sensitive formatting through this writer independent
        /// of the machine's locale.
        /// </summary>
        public Utf8StringWriter()
            : base(System.Globalization.CultureInfo.InvariantCulture)
        {
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default. Returning UTF-8 here makes an XmlWriter over
        /// this writer declare encoding="utf-8", even though the text itself stays a .NET string.
        /// </summary>
        override public System.Text.Encoding Encoding
        {
            get {
                return System.Text.Encoding.UTF8;
            }
        }
    }
}
