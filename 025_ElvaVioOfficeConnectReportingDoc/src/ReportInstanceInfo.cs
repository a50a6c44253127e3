/*
 * Records which data adapter and instance identity a report refers to, plus optional instance
 * property values, and round-trips them through XML. Property values live in a set that is created
 * only when a setter or SyncPropertyValues first needs it. Readers cope with it being absent:
 * PropertyValues yields an empty sequence and GetPropertyValue yields null. WriteXml writes an
 * "instance" element carrying the adapter id and wrapping the identity's XML, with property value
 * elements nested inside it. ReadXml reverses this, using the adapter id to rebuild each identity.
 * DeepClone copies the values into a new set but assigns the same identity reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents instance information in a serialized report.
    /// </summary>
    public class ReportInstanceInfo : IDeepCloneable<ReportInstanceInfo>, IDataInstancePropertyContainer
    {
        private const string AdapterIdAttributeName = "adapterId";
        private const string InstanceElementName = "instance";

        /// <summary>
        /// Stays null until InitializePropertyContainer runs, so a null field means no property
        /// values have been set.
        /// </summary>
        private DataInstancePropertyValueSet propertyValues;

        /// <summary>
        /// Id of the adapter associated with <see cref="InstanceIdentity"/>.
        /// </summary>
        public int DataAdapterId { get; private set; }

        /// <summary>
        /// This report instances identity.
        /// </summary>
        public Identity InstanceIdentity { get; private set; }

        /// <inheritdoc/>
        public IEnumerable<InstancePropertyValueIdentity> PropertyValues => this.propertyValues?.PropertyValues
                                                                            ?? Enumerable.Empty<InstancePropertyValueIdentity>();

        /// <summary>
        /// Creates an instance info.
        /// </summary>
        /// <param name="dataAdapterId">Id of the data adapter associated with <paramref name="instanceIdentity"/>.</param>
        /// <param name="instanceIdentity">The instance identity.</param>
        public ReportInstanceInfo(int dataAdapterId, Identity instanceIdentity)
        {
            this.DataAdapterId = dataAdapterId;
            this.InstanceIdentity = instanceIdentity;
        }

        /// <summary>
        /// Create an instance info.
        /// </summary>
        /// <remarks>This constructor is required for XML deserialization. External clients should use other constructors.</remarks>
        internal ReportInstanceInfo()
        { 
        }

        /// <summary>
        /// Create an instance info from a instance.
        /// </summary>
        /// <param name="dataInstance">Instance to get identity information from.</param>
        public ReportInstanceInfo(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            this.DataAdapterId = dataInstance.DataAdapterId;
            this.InstanceIdentity = dataInstance.Id;

            // Each value goes through SetPropertyValue, so an instance with no values leaves
            // propertyValues null.
            foreach (var value in dataInstance.PropertyValues)
            {
                this.SetPropertyValue(value);
            }
        }

        /// <inheritdoc />
        public void SetPropertyValue(InstancePropertyValueIdentity propertyValue)
        {
            this.InitializePropertyContainer();
            this.propertyValues.SetPropertyValue(propertyValue);
        }

        /// <inheritdoc />
        public void SetPropertyValues(IEnumerable<InstancePropertyValueIdentity> propertyValues)
        {
            this.InitializePropertyContainer();
            this.propertyValues.SetPropertyValues(propertyValues);
        }

        /// <inheritdoc />
        public void WriteXml(XmlWriter writer)
        {
            var instanceXml = this.InstanceIdentity.ToXml();
            // Property values are nested inside the identity element, not beside it, which is
            // where ReadXml looks for them.
            instanceXml.Add(this.PropertyValues.Select(p => p.ToXml()));

            var instanceInfoElement = new XElement(
                InstanceElementName,
                new XAttribute(AdapterIdAttributeName, this.DataAdapterId),
                instanceXml);

            instanceInfoElement.WriteTo(writer);
        }


        /// <inheritdoc />
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The attribute must be read before XElement.ReadFrom consumes the element. A missing
            // or unparsable value leaves adapterId at 0.
            int.TryParse(reader.GetAttribute(AdapterIdAttributeName), out var adapterId);
            this.DataAdapterId = adapterId;

            var instanceInfoElement = XElement.ReadFrom(reader) as XElement;
            // The first child is the identity element that WriteXml produced, and its own children
            // hold the property values.
            var instanceElement = instanceInfoElement?.Elements().FirstOrDefault();

            if (instanceElement == null)
            {
                // With no child element, the adapter id is kept but InstanceIdentity and the
                // property values stay as they were.
                return;
            }

            this.InstanceIdentity = AdapterObjectCreator.CreateIdentity(this.DataAdapterId, instanceElement);
            foreach (var instancePropertyValueElement in instanceElement.Elements())
            {
                // Children that do not build an InstancePropertyValueIdentity, such as parts of
                // the identity's own XML, are ignored.
                if (AdapterObjectCreator.CreateIdentity(this.DataAdapterId, instancePropertyValueElement) is InstancePropertyValueIdentity propertyValueIdentity)
                {
                    this.SetPropertyValue(propertyValueIdentity);
                }
            }
        }

        /// <inheritdoc />
        public ReportInstanceInfo DeepClone() => new ReportInstanceInfo()
        {
            DataAdapterId = this.DataAdapterId,
            InstanceIdentity = this.InstanceIdentity,
            propertyValues = this.propertyValues != null ? new DataInstancePropertyValueSet(this.propertyValues.PropertyValues) : null
        };

        /// <inheritdoc />
        public InstancePropertyValueIdentity GetPropertyValue(Identity propertyIdentity)
        {
            // Returns null when no values have ever been set, without creating the set.
            return this.propertyValues?.GetPropertyValue(propertyIdentity);
        }

        /// <inheritdoc />
        public void SyncPropertyValues(IDataInstancePropertyContainer propertyContainer)
        {
            this.InitializePropertyContainer();
            this.propertyValues.SyncPropertyValues(propertyContainer);
        }

        /// <summary>
        /// Every mutating method calls this first, so reads never create the set and writes always
        /// have one.
        /// </summary>
        private void InitializePropertyContainer()
        {
            if (this.propertyValues == null)
            {
                this.propertyValues = new DataInstancePropertyValueSet();
            }
        }
    }
}
