/*
 * Holds a sheet's saved view settings and reads and writes them as the child elements time,
 * cube-dims, start-period, end-period and zero-suppression. StartPeriod and EndPeriod fall back to
 * the selected calendar's periods until set, but only periods that were set are written, so a
 * fallback is never persisted. Setting StartPeriod, EndPeriod or ZeroSuppression raises
 * PropertyChanged only when the value changes. Time and CubeDimensions raise nothing, and ReadXml
 * writes the backing fields directly, so reading raises no events.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// The view state a sheet keeps between sessions: its time (calendars and columns), the cube
    /// dimensions of a cube sheet, the start and end of the time view and the zero suppression.
    /// Read from and written as the content of the "persistent-view-state" element.
    /// </summary>
    public class ViewStateInfo : IXmlSerializable, INotifyPropertyChanged
    {
        private const string TimeElementName = "time";
        private const string CubeDimensionsElementName = "cube-dims";
        private const string StartPeriodElementName = "start-period";
        private const string EndPeriodElementName = "end-period";

        private Period startPeriod;
        private Period endPeriod;
        private ZeroSuppression zeroSuppression;

        public ViewStateInfo()
        {
        }

        /// <summary>
        /// For a cube sheet; a null set of dimensions throws, while the parameterless constructor
        /// leaves CubeDimensions null.
        /// </summary>
        public ViewStateInfo(CubeDimensions cubeDimensions)
        {
            this.CubeDimensions = cubeDimensions ?? throw new ArgumentNullException(nameof(cubeDimensions));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Time Time { get; set; }

        public CubeDimensions CubeDimensions { get; set; }

        /// <summary>
        /// Gets or sets the start of the time view; it is that of the selected calendar until one
        /// is set.
        /// </summary>
        public Period StartPeriod
        {
            // Either link of the chain may be null, so the result is null when no period was set
            // and no calendar is selected.
            get => this.startPeriod ?? this.Time?.Calendar?.StartPeriod;
            set => this.SetProperty(ref this.startPeriod, value);
        }

        /// <summary>
        /// Gets or sets the end of the time view; it is that of the selected calendar until one
        /// is set.
        /// </summary>
        public Period EndPeriod
        {
            get => this.endPeriod ?? this.Time?.Calendar?.EndPeriod;
            set => this.SetProperty(ref this.endPeriod, value);
        }

        public ZeroSuppression ZeroSuppression
        {
            get => this.zeroSuppression;
            set => this.SetProperty(ref this.zeroSuppression, value);
        }

        /// <summary>
        /// Gives the selected calendar the versions compared in the view.
        /// </summary>
        public void SetVersionComparisonInfo(VersionComparisonInfo versionComparisonInfo)
        {
            // Does nothing while no time or calendar is set.
            this.Time?.Calendar?.SetVersionComparisonInfo(versionComparisonInfo);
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

            // The root's name is not checked, and a child that is absent keeps the current value;
            // for example, an instance with a start period set keeps it if there is no
            // start-period child.
            XElement element = XNode.ReadFrom(reader) as XElement;
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    // Time is replaced only after the new one has read its own child element.
                    case TimeElementName:
                        var time = new Time();
                        using (XmlReader timeReader = child.CreateReader())
                        {
                            time.ReadXml(timeReader);
                        }

                        this.Time = time;
                        break;
                    case CubeDimensionsElementName:
                        this.CubeDimensions = CubeDimensions.FromXElement(child);
                        break;
                    case StartPeriodElementName:
                        this.startPeriod = ReadPeriod(child);
                        break;
                    case EndPeriodElementName:
                        this.endPeriod = ReadPeriod(child);
                        break;
                    case ZeroSuppression.ElementName:
                        this.zeroSuppression = ZeroSuppression.FromXElement(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the content; the caller writes the persistent-view-state element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (this.Time != null)
            {
                writer.WriteStartElement(TimeElementName);
                this.Time.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.CubeDimensions != null)
            {
                writer.WriteStartElement(CubeDimensionsElementName);
                this.CubeDimensions.WriteXml(writer);
                writer.WriteEndElement();
            }

            WritePeriod(writer, StartPeriodElementName, this.startPeriod);
            WritePeriod(writer, EndPeriodElementName, this.endPeriod);

            if (this.zeroSuppression != null)
            {
                writer.WriteStartElement(ZeroSuppression.ElementName);
                this.zeroSuppression.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Compares through the getters, so a start period taken from the calendar equals the same
        /// period set by hand. Time counts only through its calendar's Id, compared ordinally, and
        /// two null ids match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ViewStateInfo other
                && Equals(this.CubeDimensions, other.CubeDimensions)
                && Equals(this.StartPeriod, other.StartPeriod)
                && Equals(this.EndPeriod, other.EndPeriod)
                && Equals(this.ZeroSuppression, other.ZeroSuppression)
                && string.Equals(this.Time?.Calendar?.Id, other.Time?.Calendar?.Id, StringComparison.Ordinal);
        }

        /// <summary>
        /// Time is left out of the hash; equal objects still hash alike because every part hashed
        /// here is also compared in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.CubeDimensions, this.StartPeriod, this.EndPeriod, this.ZeroSuppression);
        }

        /// <summary>
        /// Period reads itself from a reader over this element alone.
        /// </summary>
        private static Period ReadPeriod(XElement element)
        {
            var period = new Period();
            using (XmlReader periodReader = element.CreateReader())
            {
                period.ReadXml(periodReader);
            }

            return period;
        }

        private static void WritePeriod(XmlWriter writer, string elementName, Period period)
        {
            if (period == null)
            {
                return;
            }

            writer.WriteStartElement(elementName);
            period.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Compares the field, not the getter: with the field null, setting a period equal to the
        /// calendar's still stores it and raises the event. The event name comes from
        /// CallerMemberName, for example StartPeriod.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
