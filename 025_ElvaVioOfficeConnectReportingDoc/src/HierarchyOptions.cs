using ElvaVio.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents the options that can be used by an element reference when retrieving the members of a hierarchy.
    /// </summary>
    public class HierarchyOptions : IXmlSerializable, IDeepCloneable<HierarchyOptions>
    {
        #region Constants

        private const string ExcludeOptionsAttributeName = "exclude";

        private const string DepthAttributeName = "depth";

        private const string ExpandAfterAttributeName = "expandAfter";

        private const string TypeAttributeName = "type";

        private const string IsDynamicAttributeName = "isDynamic";

        #endregion

        #region Private Members
        private HierarchyExcludeOptions excludeOptions;
        #endregion Private Members
        #region Public Members 
        /// <summary>
        /// The type of hierarchy to use with these options.
        /// </summary>
        public HierarchyType Type { get; private set; }

        /// <summary>
        /// When <see cref="Type"/> is <see cref="HierarchyType.ExpandToLevel"/>, this specifies to which depth to expand the hierarchy.
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// A flag indicating whether to expand after the hierarchy.
        /// </summary>
        public bool ExpandAfter { get; private set; }

        /// <summary>
        /// A flag indicating whether to return members which are dynamic
        /// </summary>
        public bool IsDynamic { get; private set; }

        /// <summary>
        /// Indicates whether or not to not include intermediate generations.
        /// </summary>
        public bool ExcludeIntermediateGenerations => excludeOptions.HasFlag(HierarchyExcludeOptions.IntermediateGenerations);

        /// <summary>
        /// Indicates whether or not to not include uncategorized members.
        /// </summary>
        public bool ExcludeUncategorized => excludeOptions.HasFlag(HierarchyExcludeOptions.Uncategorized);

        /// <summary>
        /// Indicates whether or not to not include elimination members.
        /// </summary>
        public bool ExcludeElimination => excludeOptions.HasFlag(HierarchyExcludeOptions.Elimination);

        /// <summary>
        /// Indicates whether or not when expanding on the descendants of the root, include the members that are injected onto the root.
        /// </summary>
        /// <remarks>
        /// Hidden members are only injected to the root level member. If we expand after all (self, after, expandafter), and there are hidden members, we would
        /// filter out hidden members related to the root since we are expanding all in theory. This will cause duplicate issue when specifying both self and expandafter,
        /// since both start with all members in the hierarchy. e.g. Member1(Hidden), Member2, self and expandafter would yield Member2 and Member2 again after expanding
        /// Member2.
        /// </remarks>
        public bool IncludeRootInjectedOnDescendants => IsDynamic || !excludeOptions.HasFlag(HierarchyExcludeOptions.RootInjectedOnDescendants);
        #endregion Public Members 

        /// <summary>
        /// Parameterless constructor for XML deserialization; every option stays at its default
        /// until ReadXml assigns it.
        /// </summary>
        internal HierarchyOptions() { }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="depth">When <paramref name="type"/> is <see cref="HierarchyType.ExpandToLevel"/>, this describes to which depth to expand the hierarchy.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        public HierarchyOptions(HierarchyType type, int depth, bool expandAfter)
        {
            // Only ExpandToLevel rejects a zero depth; every other type accepts any depth,
            // including negative values, and keeps it as given.
            if (type == HierarchyType.ExpandToLevel && depth == 0)
            {
                // The parameter name reported is the XML attribute name "depth", which matches the
                // constructor parameter name.
                throw new ArgumentException("ExpandToLevel can't be used with 0 depth.", DepthAttributeName);
            }

            Type = type;
            Depth = depth;
            ExpandAfter = expandAfter;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="depth">When <paramref name="type"/> is <see cref="HierarchyType.ExpandToLevel"/>, this describes to which depth to expand the hierarchy.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        /// <param name="excludeOptions">Exclusions on expanded member list.</param>
        public HierarchyOptions(HierarchyType type, int depth, bool expandAfter, HierarchyExcludeOptions excludeOptions) 
            : this(type, depth, expandAfter)
        {
            this.excludeOptions = excludeOptions;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        /// <param name="excludeOptions">Exclusions on expanded member list.</param>
        public HierarchyOptions(HierarchyType type, bool expandAfter, HierarchyExcludeOptions excludeOptions) : this(type, expandAfter)
        {
            this.excludeOptions = excludeOptions;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        /// <param name="excludeOptions"> Options for instructing a report to exclude intermediate generations of MEMBERS. This is not supported by all data adapters. </param>
        /// <param name="isDynamic"> Specifies whether to return dynamic members description here</param>
        public HierarchyOptions(HierarchyType type, bool expandAfter, HierarchyExcludeOptions excludeOptions, bool isDynamic) : this(type, expandAfter, isDynamic)
        {
            this.excludeOptions = excludeOptions;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        public HierarchyOptions(
            HierarchyType type,
            bool expandAfter)
        {
            // This overload leaves Depth at 0 without the ExpandToLevel check, so an ExpandToLevel
            // instance with depth 0 can still be created through it.
            Type = type;
            ExpandAfter = expandAfter;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        /// <param name="isDynamic">Specifies whether to return dynamic members description here</param>
        public HierarchyOptions(
            HierarchyType type,
            bool expandAfter,
            bool isDynamic)
        {
            Type = type;
            ExpandAfter = expandAfter;
            IsDynamic = isDynamic;
        }

        /// <summary>
        /// Creates hierarchy options.
        /// </summary>
        /// <param name="type">Describes the type of hierarchy to use with these options.</param>
        /// <param name="depth">When <paramref name="type"/> is <see cref="HierarchyType.ExpandToLevel"/>, this describes to which depth to expand the hierarchy.</param>
        /// <param name="expandAfter">Specifies whether to expand after the hierarchy.</param>
        /// <param name="excludeOptions">Exclusions on expanded member list.</param>
        /// <param name="isDynamic"> Specifies whether to return dynamic members description here</param>
        public HierarchyOptions(HierarchyType type, int depth, bool expandAfter, HierarchyExcludeOptions excludeOptions, bool isDynamic) : this(type, depth, expandAfter)
        {
            this.excludeOptions = excludeOptions;
            IsDynamic = isDynamic;
        }
    

        /// <summary>
        /// Creates a deep clone of this.
        /// </summary>
        /// <returns>A deep clone of this.</returns>
        public HierarchyOptions DeepClone()
        {
            // The five-argument constructor copies the private exclusion flags, which the shorter
            // overloads would drop. It also rejects an ExpandToLevel instance with depth 0, even
            // though the two-argument overload can create one.
            return new HierarchyOptions(Type, Depth, ExpandAfter, excludeOptions, IsDynamic);
        }

        /// <summary>
        /// Returns null -- not used for this class.
        /// </summary>
        /// <returns>null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the values from the given xml into this.
        /// </summary>
        /// <param name="reader">The xml reader to use when assigning the field values.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Type = (HierarchyType)reader.GetAttributeValue<int>(TypeAttributeName);
            Depth = reader.GetAttributeValue<int>(DepthAttributeName);
            ExpandAfter = reader.GetAttributeValue<bool>(ExpandAfterAttributeName);
            // A missing "exclude" attribute defaults by type: ExpandToLevel excludes intermediate
            // generations and every other type excludes nothing. Type is assigned before this
            // line, so the default depends on that order.
            excludeOptions = (HierarchyExcludeOptions)reader.GetAttributeValue<int>(ExcludeOptionsAttributeName, Type == HierarchyType.ExpandToLevel ? (int)HierarchyExcludeOptions.IntermediateGenerations : (int)HierarchyExcludeOptions.None);
            // A missing "isDynamic" attribute reads as false, so XML written without that
            // attribute still loads.
            IsDynamic = reader.GetNullableAttributeValue<bool>(IsDynamicAttributeName) ?? false;
            // Advances the reader past the options element so the caller continues with the next
            // node.
            reader.Read();
        }

        /// <summary>
        /// Writes the xml representation of this into the given xml writer.
        /// </summary>
        /// <param name="writer">The xml writer to use when writing the xml representation of this.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement("options");
            writer.WriteAttributeString(TypeAttributeName, XmlConvert.ToString((int)Type));
            // The attribute order written here does not matter to ReadXml, which looks up each
            // attribute by name.
            writer.WriteAttributeString(ExpandAfterAttributeName, XmlConvert.ToString(ExpandAfter));
            writer.WriteAttributeString(DepthAttributeName, XmlConvert.ToString(Depth));
            writer.WriteAttributeString(ExcludeOptionsAttributeName, XmlConvert.ToString((int)excludeOptions));
            writer.WriteAttributeString(IsDynamicAttributeName, XmlConvert.ToString(IsDynamic));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Compares for value equality.
        /// </summary>
        /// <param name="obj">The object to compare for value equality</param>
        /// <returns>True if the objects represent the same value, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            HierarchyOptions toCompare = obj as HierarchyOptions;
            if (toCompare == null)
            {
                return false;
            }

            // The raw exclusion flags are compared rather than the derived properties, so
            // instances that differ only in RootInjectedOnDescendants are not equal, even when
            // IsDynamic makes that flag irrelevant.
            return
                Type == toCompare.Type &&
                Depth == toCompare.Depth &&
                ExpandAfter == toCompare.ExpandAfter &&
                IsDynamic == toCompare.IsDynamic &&
                excludeOptions == toCompare.excludeOptions;
        }


        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>An integer hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same five values as Equals, so equal instances always hash alike.
            return GeneralUtility.CombineHashCodes(new object[] { Type, Depth, ExpandAfter, IsDynamic, excludeOptions });
        }
      
    }
}
