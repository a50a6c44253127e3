/*
 * Moves CopyDefinitionInfo objects through the Windows clipboard as XML, under a format name built
 * from the product's short name. SetData serializes the object and stores the bytes as a stream in
 * that format, and ReadData reads that stream back and deserializes it, returning null when the
 * format is absent.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using static System.FormattableString;

    public class ClipboardClient : IClipboardClient<CopyDefinitionInfo>
    {
        private static readonly string clipboardDataFormatName = 
            Invariant($"{ProductInfo.ProductNameShort} CopyDefinitionInput");
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CopyDefinitionInfo));

        /// <summary>
        /// True whenever the clipboard lacks this particular format, even if it holds text or other
        /// data.
        /// </summary>
        public bool IsEmpty => !Clipboard.ContainsData(clipboardDataFormatName);

        /// <summary>
        /// Clipboard.Clear empties the whole clipboard, not only this format.
        /// </summary>
        public void Clear() => Clipboard.Clear();

        public CopyDefinitionInfo ReadData()
        {
            if (IsEmpty)
            {
                return null;
            }

            using (var dataStream = (System.IO.Stream)Clipboard.GetData(clipboardDataFormatName))
            {
                return Xml.DeserializeData<CopyDefinitionInfo>(dataStream);
            }
        }

        public void SetData(CopyDefinitionInfo data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException(nameof(data));
            }

            using (var stream = new System.IO.MemoryStream())
            {
                serializer.Serialize(stream, data);
                // The clipboard gets a stream of its own, which outlives this one and reads from the start.
                Clipboard.SetData(clipboardDataFormatName, new System.IO.MemoryStream(stream.ToArray()));
            }
        }
    }
}
