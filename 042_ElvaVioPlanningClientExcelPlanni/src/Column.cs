/*
 * Describes one column by its root time period, whether that period is absolute or relative, an
 * optional label and a per-stratum visibility list, and maps these to and from the attributes of
 * an XML element. The constructor builds the visibility list by walking a stratum chain, with
 * every entry visible. ReadXml rebuilds the list from "strataId-<n>" attributes and recomputes
 * ShowAll, which WriteXml never writes.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    public class Column : IXmlSerializable
    {
        private const string ShowStratumAttributePrefix = "strataId";

        private const string EncodedRootTimePeriodRelativeAttributeName = "rel-rootTimePeriod";
        private const string EncodedRootTimePeriodAttributeName = "rootTimePeriod";
        private const string RootLabelAttributeName = "dy-label";

        public string EncodedTimePeriod { get; private set; }

        public bool IsRelativeRoot { get; set; }

        public string RootTimePeriodLabel { get; set; }

        public Collection<StratumVisibilityInfo> StrataVisibilityInfo { get; private set; }

        public bool ShowAll { get; set; }

        public Column() { }

        /// <summary>
        /// Walks from rootStratum down through each ChildStratum until null, so a chain of three
        /// strata yields three visible entries in that order, and ShowAll is true.
        /// </summary>
        public Column(ElvaVio.Planning.Client.Period period, Stratum rootStratum, bool isRelativeRoot)
        {
            if (period == null)
            {
                throw new ArgumentNullException("period");
            }

            if (rootStratum == null)
            {
                throw new ArgumentNullException("rootStratum");
            }

            EncodedTimePeriod = period.EncodedTimePeriod;
            IsRelativeRoot = isRelativeRoot;
            RootTimePeriodLabel = period.Name;
            StrataVisibilityInfo = new Collection<StratumVisibilityInfo>();
            for (var currentStratum = rootStratum;
                currentStratum != null;
                currentStratum = currentStratum.ChildStratum)
            {
                StrataVisibilityInfo.Add(new StratumVisibilityInfo(currentStratum.Id, true));
            }

            ShowAll = true;
        }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            GeneralUtility.CheckNotNull(reader, "reader");

            var element = XNode.ReadFrom(reader) as XElement;
            if (element == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            // The absolute attribute wins. Only when it is missing or empty is the relative one
            // read and IsRelativeRoot set to true, and that happens even if the relative attribute
            // is absent too.
            EncodedTimePeriod = element.GetAttributeValue(EncodedRootTimePeriodAttributeName, null);
            if (string.IsNullOrEmpty(EncodedTimePeriod))
            {
                EncodedTimePeriod = element.GetAttributeValue(EncodedRootTimePeriodRelativeAttributeName, null);
                IsRelativeRoot = true;
            }

            RootTimePeriodLabel = element.GetAttributeValue(RootLabelAttributeName, null);

            StrataVisibilityInfo = new Collection<StratumVisibilityInfo>();
            bool showAll = true, showStratumFound = false;

            // Uses an ordinal prefix match, then the name must split on '-' into exactly two parts
            // whose second part parses as an integer. "strataId-7" passes, while "strataId-x" and
            // "strataId-1-2" are skipped. The stored Id is the text after the dash, not the parsed
            // number.
            foreach (var attribute in element.Attributes().Where(x => x.Name.LocalName.StartsWith(ShowStratumAttributePrefix, StringComparison.Ordinal)))
            {
                var split = attribute.Name.LocalName.Split(new char[] { '-' });
                int stratumId;
                if (split.Length == 2 && int.TryParse(split[1], out stratumId))
                {
                    showStratumFound = true;
                    // XmlConvert accepts "1" and "0" as well as "true" and "false", which matches
                    // the digits WriteXml emits; any other value throws FormatException.
                    var visible = XmlConvert.ToBoolean(attribute.Value);
                    showAll &= visible;
                    StrataVisibilityInfo.Add(new StratumVisibilityInfo(split[1], visible));
                }
            }
            // ShowAll is true only if at least one stratum attribute was found and all of them
            // were visible. For example, "strataId-3"="1" together with "strataId-5"="0" gives
            // false, and an element with no stratum attributes also gives false.
            ShowAll = showStratumFound & showAll;
        }

        public void WriteXml(XmlWriter writer)
        {
            GeneralUtility.CheckNotNull(writer, "writer");

            if (!string.IsNullOrEmpty(EncodedTimePeriod))
            {
                // The time period is written under whichever attribute name IsRelativeRoot
                // selects, which is the same pair that ReadXml checks.
                writer.WriteAttributeString(IsRelativeRoot ? EncodedRootTimePeriodRelativeAttributeName : EncodedRootTimePeriodAttributeName, EncodedTimePeriod);
            }
            if (!string.IsNullOrEmpty(RootTimePeriodLabel))
            {
                writer.WriteAttributeString(RootLabelAttributeName, RootTimePeriodLabel);
            }
            foreach(var stratumVisibilityInfo in StrataVisibilityInfo)
            {
                // Visibility is written as "1" or "0". Round-tripping a constructed column, where
                // every entry is visible, gives back ShowAll true.
                writer.WriteAttributeString(ShowStratumAttributePrefix + "-" + stratumVisibilityInfo.Id, Convert.ToInt32(stratumVisibilityInfo.Visible).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        #endregion // IXmlSerializable Members

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Column;
            return other != null
                && string.Equals(EncodedTimePeriod, other.EncodedTimePeriod, StringComparison.Ordinal)
                && IsRelativeRoot == other.IsRelativeRoot
                && ShowAll == other.ShowAll
                && (string.IsNullOrEmpty(RootTimePeriodLabel) && string.IsNullOrEmpty(other.RootTimePeriodLabel) || string.Equals(RootTimePeriodLabel, other.RootTimePeriodLabel, StringComparison.Ordinal))
                && ((StrataVisibilityInfo == null && other.StrataVisibilityInfo == null) || StrataVisibilityInfo.SequenceEqual(other.StrataVisibilityInfo));
        }
    }
}
