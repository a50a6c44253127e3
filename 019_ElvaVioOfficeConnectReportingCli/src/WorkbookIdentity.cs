/*
 * Wraps a nonzero integer workbook id as an Identity whose equality, hash code and XML form depend
 * only on that id. The constructor also refuses to build an identity when OfficeHelper reports
 * Office as not installed or unsupported, so creation fails outright on such machines.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Common.Office;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Represents the identity for a given Excel Workbook.
    /// </summary>
    public sealed class WorkbookIdentity : Identity
    {
        private const string XmlElementName = "workbookIdentity";
        private const string CodeAttributeName = "id";
        private readonly int id;

        public WorkbookIdentity(int workbookId)
        {
            // Zero is the int default and is treated as unset, so new WorkbookIdentity(0) throws;
            // negative ids still pass.
            if (workbookId == default(int))
            {
                throw new ArgumentException("The id is not set to a value.");
            }

            if (OfficeHelper.ExecutableVersion == OfficeStatus.NotInstalled)
            {
                throw new InvalidOperationException("Office version can't be Not Installed.");
            }

            if (OfficeHelper.ExecutableVersion == OfficeStatus.Unsupported)
            {
                throw new InvalidOperationException("This is an unsupported version of Office.");
            }

            id = workbookId;
        }

        public override bool Equals(Identity other)
        {
            // Any other Identity subtype becomes null through the as cast and so compares unequal.
            return Equals(other as WorkbookIdentity);
        }

        public bool Equals(WorkbookIdentity other)
        {
            if (other == null)
            {
                return false;
            }

            return this.id == other.id;
        }

        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(CodeAttributeName, this.id));
        }

        protected override int GetHashCodeInternal()
        {
            return id.GetHashCode();
        }
    }
}
