/*
 * Exposes the base64 text content of an XML element as a forward-only stream. Stream-based code
 * can then read binary data from an XmlReader, or write it to an XmlWriter, without holding it as
 * one base64 string. Each instance wraps exactly one of the two, and CanRead and CanWrite report
 * which.
 */
namespace ElvaVio.Common
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// A stream over the base64 content of the current XML element: reads decode the content of an
    /// <see cref="XmlReader"/>, writes encode into an <see cref="XmlWriter"/>.
    /// </summary>
    public sealed class XmlBinaryValueStream : Stream
    {
        private readonly XmlReader reader;
        private readonly XmlWriter writer;

        public XmlBinaryValueStream(XmlReader reader)
        {
            this.reader = Throw.IfNull(reader, nameof(reader));
        }

        public XmlBinaryValueStream(XmlWriter writer)
        {
            this.writer = Throw.IfNull(writer, nameof(writer));
        }

        public override bool CanRead => this.reader != null;
        public override bool CanSeek => false;
        public override bool CanWrite => this.writer != null;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => this.writer?.Flush();
        /// <summary>
        /// Decodes from the reader's current position and returns 0 once the content is used up,
        /// which ends a copy loop.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) => this.reader.ReadContentAsBase64(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => this.writer.WriteBase64(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
