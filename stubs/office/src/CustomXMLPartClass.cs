// Stand-in for a custom XML part of an Office document (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the part's
// XML in memory.
using System;
using System.IO;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CustomXMLPart"/>.
    /// </summary>
    public class CustomXMLPartClass : CustomXMLPart
    {
        private readonly Action<CustomXMLPartClass> remove;

        internal CustomXMLPartClass(string id, string xml, Action<CustomXMLPartClass> remove)
        {
            this.Id = id;
            this.XML = xml;
            this.remove = remove;
        }

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public string XML { get; private set; }

        /// <inheritdoc />
        public bool Load(string FilePath)
        {
            this.XML = File.ReadAllText(FilePath);
            return true;
        }

        /// <inheritdoc />
        public void Delete()
        {
            this.remove(this);
        }
    }
}
