namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// The start or the end of a sheet's time view: a fixed point (the start or end of the
    /// version), an offset from the start of the plan, from the current period of a stratum or
    /// from the view's start, or a leaf timeslot. Written as the attributes "type" (the
    /// <see cref="PeriodTypeName"/>) and "value".
    /// </summary>
    public class Period : IXmlSerializable
    {
        private const string TypeAttributeName = "type";
        private const string ValueAttributeName = "value";
        private const string StartOfVersionTypeName = "start-of-version";
        private const string StartOfPlanTypeName = "start-of-plan";
        private const string EndOfVersionTypeName = "end-of-version";
        private const string NextTypeName = "next";
        private const string CurrentStratumPrefix = "current-strata-";
        private const string LeafStratumPrefix = "leaf-strata-";

        public Period()
        {
        }

        private Period(string periodTypeName, string displayName)
        {
            this.PeriodTypeName = periodTypeName;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Gets the start of the version.
        /// </summary>
        public static Period StartOfVersion => new Period(StartOfVersionTypeName, Strings.PeriodTypeStartOfVersion);

        /// <summary>
        /// Gets the start of the plan; the value is an offset in leaf periods.
        /// </summary>
        public static Period StartOfPlan => new Period(StartOfPlanTypeName, Strings.PeriodTypeStartOfPlan);

        /// <summary>
        /// Gets the end of the version.
        /// </summary>
        public static Period EndOfVersion => new Period(EndOfVersionTypeName, Strings.PeriodTypeEndOfVersion);

        /// <summary>
        /// Gets the period the given number of leaf periods after the view's start.
        /// </summary>
        public static Period Next => new Period(NextTypeName, Strings.PeriodTypeNext);

        /// <summary>
        /// Gets or sets the name of the kind of period; a period of a stratum names the stratum's id.
        /// </summary>
        public string PeriodTypeName { get; private set; }

        /// <summary>
        /// Gets or sets the name shown for the kind of period.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the offset in leaf periods, or the timeslot of a leaf period.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Gets what the period is measured from.
        /// </summary>
        public CalendarPeriodType CalendarPeriodType
        {
            get
            {
                switch (this.PeriodTypeName)
                {
                    case StartOfPlanTypeName:
                        return CalendarPeriodType.Plan;
                    case EndOfVersionTypeName:
                        return CalendarPeriodType.EndOfVersion;
                    case NextTypeName:
                        return CalendarPeriodType.Next;
                }

                if (this.PeriodTypeName?.StartsWith(CurrentStratumPrefix, StringComparison.Ordinal) == true)
                {
                    return CalendarPeriodType.Current;
                }

                if (this.PeriodTypeName?.StartsWith(LeafStratumPrefix, StringComparison.Ordinal) == true)
                {
                    return CalendarPeriodType.Leaf;
                }

                return CalendarPeriodType.Version;
            }
        }

        /// <summary>
        /// Gets the current period of the stratum; the value is an offset in leaf periods.
        /// </summary>
        public static Period GetCurrentPeriod(Stratum stratum)
        {
            if (stratum == null)
            {
                throw new ArgumentNullException(nameof(stratum));
            }

            return new Period(CurrentStratumPrefix + stratum.Id, stratum.Name);
        }

        /// <summary>
        /// Gets a leaf period chosen in the stratum; the value is its timeslot.
        /// </summary>
        public static Period GetLeafPeriod(Stratum stratum)
        {
            if (stratum == null)
            {
                throw new ArgumentNullException(nameof(stratum));
            }

            return new Period(LeafStratumPrefix + stratum.Id, string.Format(CultureInfo.CurrentCulture, "{0} ({1})", stratum.Name, Strings.PeriodTypeStratumDisplayName));
        }

        public XmlSchema GetSchema() => null;

        /// <summary>
        /// Reads the whole element; the reader ends past it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            XElement element = XNode.ReadFrom(reader) as XElement;
            this.PeriodTypeName = element.GetAttributeValue(TypeAttributeName, StartOfVersionTypeName);
            this.Value = element.GetAttributeValue<int>(ValueAttributeName, 0);
        }

        /// <summary>
        /// Writes the attributes; the caller writes the element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(TypeAttributeName, this.PeriodTypeName ?? StartOfVersionTypeName);
            writer.WriteAttributeString(ValueAttributeName, XmlConvert.ToString(this.Value));
        }

        public override bool Equals(object obj)
        {
            return obj is Period other
                && string.Equals(this.PeriodTypeName, other.PeriodTypeName, StringComparison.Ordinal)
                && this.Value == other.Value;
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.PeriodTypeName, this.Value);
        }
    }
}
