/*
 * Holds a JSON credential string, first passed through Throw.IfNullOrEmpty and then stored.
 */
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    public class JsonCredentialSource : ICredentialSource
    {
        public string Json { get; }

        public JsonCredentialSource(string json)
        {
            this.Json = Throw.IfNullOrEmpty(json, nameof(json));
        }
    }
}
