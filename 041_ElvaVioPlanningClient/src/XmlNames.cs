/*
 * Holds XML element and attribute names as constants, so each spelling is written once and shared
 * across the client.
 */
namespace ElvaVio.Planning.Client
{
    internal static class XmlNames
    {
        public const string Code = "code";
        /// <summary>
        /// The XML text is the short form "el", not the constant's name.
        /// </summary>
        public const string Element = "el";
        public const string Id = "id";
        public const string Label = "label";
        public const string Name = "name";
        public const string ShortName = "shortName";
        public const string Type = "type";
        /// <summary>
        /// Written as the abbreviation "seqNo".
        /// </summary>
        public const string SequenceNumber = "seqNo";
        public const string Include = "include";
        public const string InaccessibleValues = "inaccessibleValues";
        public const string Uncategorized = "uncategorized";
        public const string IsInternalCallForDisplayName = "isInternalCallForDisplayName";
        public const string InstanceCodeAttributeName = "instanceCode";
        public const string EffectiveDateAttributeName = "effectiveDate";
        /// <summary>
        /// The XML name is "versionId", shorter than the constant.
        /// </summary>
        public const string ModelVersionIdAttributeName = "versionId";
    }
}
