using System;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Common.Data.Folio
{
    /// <summary>
    /// Base of the folios: the header of the folio, its properties, its criteria and its change flag.
    /// </summary>
    [Serializable]
    public abstract class BaseFolio : INugget, IObjectInfoOwner, ICloneable
    {
        private NuggetInfo info = new NuggetInfo();

        private FolioProperties folioProperties = new FolioProperties();

        protected BaseFolio()
        {
        }

        protected BaseFolio(string name, byte aauId)
        {
            this.info = new NuggetInfo(name);
        }

        protected BaseFolio(NuggetKey key)
        {
            this.info = new NuggetInfo(key);
        }

        protected BaseFolio(NuggetInfo info)
        {
            this.info = info ?? throw new ArgumentNullException(nameof(info));
        }

        protected BaseFolio(BaseFolio copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.info = new NuggetInfo(copy.info);
            this.Criteria = copy.Criteria?.DeepClone() as ReportCriteria;
            this.AreFiltersEnabled = copy.AreFiltersEnabled;
        }

        /// <summary>
        /// The header of the folio.
        /// </summary>
        [XmlElement("NI")]
        public NuggetInfo Info
        {
            get { return this.info; }
            set { this.info = value; }
        }

        /// <summary>
        /// The header of the folio (the same object as <see cref="Info"/>).
        /// </summary>
        [XmlIgnore]
        public NuggetInfo MyNuggetInfo
        {
            get { return this.info; }
            set { this.info = value; }
        }

        [XmlIgnore]
        public virtual FolioProperties MyFolioProperties
        {
            get { return this.folioProperties; }
            set { this.folioProperties = value; }
        }

        [XmlIgnore]
        public abstract FolioResult FolioResultData { get; set; }

        [XmlIgnore]
        public virtual ReportCriteria Criteria { get; set; }

        public bool AreFiltersEnabled { get; set; }

        /// <summary>
        /// True when the folio was changed since it was last saved.
        /// </summary>
        [XmlIgnore]
        public bool FolioChanged { get; set; }

        public abstract object Clone();

        public override bool Equals(object obj)
        {
            BaseFolio other = obj as BaseFolio;
            return other != null && Equals(this.info, other.info);
        }

        public override int GetHashCode()
        {
            return this.info != null ? this.info.GetHashCode() : 0;
        }
    }
}
