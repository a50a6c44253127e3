/*
 * Report part content that serializes itself to XML, deep-clones and reports an element name.
 */
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public interface IReportPartContent: IXmlSerializable, IDeepCloneable<IReportPartContent>
    {
        string ElementName { get; }
    }
}
