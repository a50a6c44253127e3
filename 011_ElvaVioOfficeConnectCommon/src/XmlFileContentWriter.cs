/*
 * Writes an XML-serializable value to a fixed file path through the shared Xml helper.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    public class XmlFileContentWriter<T> : IContentWriter<T> where T : IXmlSerializable
    {
        private readonly string filePath;

        public XmlFileContentWriter(string filePath)
        {
            this.filePath = Throw.IfNullOrEmpty(filePath, nameof(filePath));
        }

        public void Write(T content)
        {
            try
            {
                // An IOException is only logged at verbose level and swallowed, so callers get no
                // sign the write failed; other exceptions propagate.
                Xml.SerializeData(this.filePath, content);
            }
            catch (IOException e)
            {
                Logger.LogExceptionVerbose(e, "Exception writing content");
            }
        }
    }
}
