/*
 * Pairs a lookup key with the content found for it. The constructor checks the key for null and
 * the content for null or whitespace before storing them.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CustomContentStorageFindResult<TKey>
    {
        public TKey Key { get; } 
        public string Content { get; }

        public CustomContentStorageFindResult(TKey key, string content)
        {
            Throw.IfNull(key, nameof(key));
            Throw.IfNullOrWhiteSpace(content, nameof(content));

            Key = key;
            Content = content;
        }
    }
}
