/*
 * Internal constants: latest version 14, latest revision 0.
 */
namespace Jalvono.MAX.Crossfire.Data {
    internal static class WordDocumentVersion {
        public const int LatestVersion = 14;
        public const int LatestRevision = 0;
    }
}
