/*
 * Abstract base for XML-serializable labels compared by value; the object Equals and GetHashCode
 * overrides route to subclass-supplied equality and hashing.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Reporting.Common
{
    public abstract class LabelDefinition : IXmlSerializable, IEquatable<LabelDefinition>
    {
        public const string ElementName = "labelDefinition"; 

        public int Id { get; protected set; }
        public abstract LabelType LabelType { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any object that is not a LabelDefinition reaches the typed overload as null, so each
            // subclass must answer false for null.
            return (Equals(obj as LabelDefinition));
        }

        public override int GetHashCode()
        {
            return GetHashCodeInternal();
        }

        public abstract XmlSchema GetSchema();

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(XmlWriter writer);

        public abstract bool Equals(LabelDefinition other);

        protected abstract int GetHashCodeInternal();
    }
}
