using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A tagged block of a noteblock (a paragraph), with the nugget that tags it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DetailTable))]
    public class DetailBlock : ICloneable
    {
        public DetailBlock()
        {
        }

        protected DetailBlock(DetailBlock copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.Id = copy.Id;
            this.MyNuggetFolioCache = copy.MyNuggetFolioCache?.Clone() as DocumentNuggetFolioCache;
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The id of the block as it is used for keys and bookmarks.
        /// </summary>
        [XmlIgnore]
        public string BlockId => this.Id.ToString();

        /// <summary>
        /// The nugget that tags the block as a whole.
        /// </summary>
        public DocumentNuggetFolioCache MyNuggetFolioCache { get; set; }

        /// <summary>
        /// Returns every nugget of the block.
        /// </summary>
        public virtual List<DocumentNuggetFolioCache> GetAllNFCs()
        {
            var result = new List<DocumentNuggetFolioCache>();
            if (this.MyNuggetFolioCache != null)
            {
                result.Add(this.MyNuggetFolioCache);
            }

            return result;
        }

        public virtual object Clone()
        {
            return new DetailBlock(this);
        }
    }
}
