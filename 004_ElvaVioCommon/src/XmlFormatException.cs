using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Thrown when XML does not have the shape or content that the reader expects.
    /// </summary>
    public class XmlFormatException : Exception
    {
        public XmlFormatException(string message)
            : base(message)
        {
        }
    }
}
