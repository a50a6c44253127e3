/*
 * Carries the include options of an instance request as XML attributes through a hand-written
 * IXmlSerializable. Every setter is private, so outside ReadXml only the constructors set the
 * values. WriteXml always emits all five attributes, with booleans as XmlConvert text. ReadXml
 * treats each missing boolean attribute as false.
 */
using ElvaVio.Common;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Side properties to be included to the response.
    /// </summary>
    public sealed class InstanceInclude : IXmlSerializable
    {
        #region Constants

        /// <summary>
        /// ReadXml and WriteXml share these names, so both directions use the same XML attributes.
        /// </summary>
        private const string IncludeInstancesAttributeName = "accessibleInstances";

        private const string HierarchyAttributeName = "hierarchy";

        private const string UserPermissionsAttributeName = "userPermissions";

        private const string PasswordExpiredAttributeName = "passwordExpired";

        private const string UserLockedAttributeName = "userLocked";

        #endregion // Constants

        #region Constructors

        public InstanceInclude()
        {
        }

        public InstanceInclude(bool includeInstances)
        {
            this.IncludeInstances = includeInstances;
        }

        /// <summary>
        /// Chains to the one-flag constructor for IncludeInstances, then sets the other four
        /// values.
        /// </summary>
        public InstanceInclude(bool includeInstances, bool hierarchy, string userPermissions, bool passwordExpired, bool userLocked)
            : this(includeInstances)
        {
            this.Hierarchy = hierarchy;
            this.UserPermissions = userPermissions;
            this.PasswordExpired = passwordExpired;
            this.UserLocked = userLocked;
        }

        #endregion // Constructors

        #region Attributes

        public bool IncludeInstances { get; private set; }

        public bool Hierarchy { get; private set; }

        public string UserPermissions { get; private set; }

        public bool PasswordExpired { get; private set; }

        public bool UserLocked { get; private set; }

        #endregion // Attributes

        #region IXmlSerializable Members
        /// <summary>
        /// Only the attributes of the current element are read, and the reader is then advanced past
        /// it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The reader must be on the include element itself, because GetAttribute reads the
            // attributes of the current node.
            this.IncludeInstances = reader.GetAttributeValue(InstanceInclude.IncludeInstancesAttributeName, false);
            this.Hierarchy = reader.GetAttributeValue(InstanceInclude.HierarchyAttributeName, false);
            // Unlike the flags, this stays null when the attribute is absent instead of taking a
            // default.
            this.UserPermissions = reader.GetAttribute(InstanceInclude.UserPermissionsAttributeName);
            this.PasswordExpired = reader.GetAttributeValue(InstanceInclude.PasswordExpiredAttributeName, false);
            this.UserLocked = reader.GetAttributeValue(InstanceInclude.UserLockedAttributeName, false);
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The caller opens and closes the element and this method only adds attributes, so
            // each flag is written even when false, e.g. hierarchy="false".
            writer.WriteAttributeString(InstanceInclude.IncludeInstancesAttributeName, XmlConvert.ToString(this.IncludeInstances));
            writer.WriteAttributeString(InstanceInclude.HierarchyAttributeName, XmlConvert.ToString(this.Hierarchy));
            writer.WriteAttributeString(InstanceInclude.UserPermissionsAttributeName, this.UserPermissions);
            writer.WriteAttributeString(InstanceInclude.PasswordExpiredAttributeName, XmlConvert.ToString(this.PasswordExpired));
            writer.WriteAttributeString(InstanceInclude.UserLockedAttributeName, XmlConvert.ToString(this.UserLocked));
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null; // No schema required.
        }
        #endregion //IXmlSerializable Members
    }
}
