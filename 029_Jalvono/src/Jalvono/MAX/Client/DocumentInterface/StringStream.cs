using System.IO;
using System.Text;

namespace Jalvono.MAX.Client.DocumentInterface
{
    /// <summary>
    /// A read-only stream over the UTF-8 bytes of a string.
    /// </summary>
    public class StringStream : MemoryStream
    {
        public StringStream(string value)
            : base(Encoding.UTF8.GetBytes(value ?? string.Empty), false)
        {
        }
    }
}
