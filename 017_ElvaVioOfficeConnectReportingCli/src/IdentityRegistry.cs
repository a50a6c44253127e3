using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A registry for transforming connectors identities to strings for clients.
    /// </summary>
    public class IdentityRegistry : BidirectionalRegistry<int, Identity>
    {
        /// <summary>
        /// Keys start at 0 and rise per registry instance. Each instance numbers its identities
        /// independently.
        /// </summary>
        private int idCounter = 0;

        /// <summary>
        /// Generate the key for the item. Must be unique.
        /// </summary>
        /// <param name="item">The item to generate a key for.</param>
        protected override int GenerateKeyForItem(Identity item)
        {
            // Uniqueness relies on the counter only ever rising. Nothing here is thread-safe.
            return idCounter++;
        }
    }
}
