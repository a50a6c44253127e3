using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Holds one element set per data adapter id and instance identity; AddElementSet refuses a
    /// second set for the same instance, though Combine and ReadXml add sets without that check.
    /// </summary>
    [XmlRoot("criteria")]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ReportCriteria : IReportPartContent, IXmlSerializable, IDeepCloneable<IReportPartContent>
    {
        /// <summary>
        /// The name of this report part as defined by the report XML schema.  Use this when serializing and
        /// deserializing this class as part of a larger XML schema.  The value of this member is "criteria".
        /// </summary>
        public string ElementName => "criteria";

        /// <summary>
        /// Gets an enumerable collection of the element sets associated with this report definition.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public IEnumerable<ReportElementSet> ElementSets => elementSets.AsReadOnly();

        /// <summary>
        /// Gets a value that is true if this criteria has one or more element sets.
        /// </summary>
        public bool HasElementSets => elementSets.Count > 0;

        /// <summary>
        /// Never null: only DeepClone replaces it, and then with a new list; ElementSets hands out
        /// a read-only wrapper so callers cannot add or remove sets past the checks below.
        /// </summary>
        private List<ReportElementSet> elementSets = new List<ReportElementSet>();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ReportCriteria class.
        /// </summary>
        public ReportCriteria()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReportCriteria class from a collection of data elements from a single
        /// data instance.  Use this if you want to construct a criteria from the result of a data set query.
        /// </summary>
        /// <param name="instance">
        ///     Object representing the instance to which this criteria should be scoped.  Cannot be null.
        /// </param>
        /// <param name="elements">
        ///     List of element identities upon which the report will report.  Cannot be null or empty.
        /// </param>
        public ReportCriteria(DataInstance instance, IEnumerable<ReportElementIdentity> elements)
        {
            // Checked before touching elements so a null instance is reported ahead of any problem
            // with the element list.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // An empty list is rejected because the constructor would otherwise leave behind an
            // element set with no identities, which the removal methods below never keep.
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elements));
            }

            // The new criteria is empty at this point, so AddElementSet cannot hit its duplicate
            // check here.
            var elementSet = AddElementSet(instance);

            foreach (ReportElementIdentity element in elements)
            {
                elementSet.AddElementIdentity(element);
            }
        }

        /// <summary>
        /// Initializes a new instance of the ReportCriteria class from an array of data elements from a single data
        /// instance.  Use this if you want to construct a criteria from the result of a data set query.
        /// </summary>
        /// <param name="instance">
        ///     Object representing the instance to which this criteria should be scoped.  Cannot be null.
        /// </param>
        /// <param name="elements">
        ///     List of element identities upon which the report will report.  Cannot be null or empty.
        /// </param>
        public ReportCriteria(DataInstance instance, params ReportElementIdentity[] elements)
            : this(instance, (IEnumerable<ReportElementIdentity>)elements)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Gets an enumerable collection of element identities, assuming all element identities have been enabled.
        /// </summary>
        /// <param name="instance">The instance to which this element set is associated.</param>
        /// <returns>The enumerable collection of element identities.</returns>
        public IEnumerable<ReportElementIdentity> GetElementIdentities(DataInstance instance) =>
            GetElementIdentities(instance, ReportElementFilterOptions.AllEnabled);

        /// <summary>
        /// Gets an enumerable collection of element identities, filtered by whether they are disabled, enabled or both.
        /// </summary>
        /// <param name="instance">The instance to which this element set is associated.</param>
        /// <param name="options">Controls whether to select only enabled element identities, all element identities, or only disabled element identities.</param>
        /// <returns>The enumerable collection of element identities.</returns>
        public IEnumerable<ReportElementIdentity> GetElementIdentities(DataInstance instance, ReportElementFilterOptions options) =>
            GetElementSet(instance)?.ElementIdentities(options) ?? Enumerable.Empty<ReportElementIdentity>();

        /// <summary>
        /// Adds an element set for a given instance if one does not already exist for this criteria's data source.
        /// </summary>
        /// <param name="instance">
        ///     The instance to which this element set is associated.  Cannot be null.
        /// </param>
        /// <returns>The newly created element set object.</returns>
        public ReportElementSet AddElementSet(DataInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Lookup goes through IsInstanceCompatible, so an existing set that is compatible with
            // the instance blocks the add even if its ids are not literally equal.
            var elementSet = GetElementSet(instance);

            if (elementSet != null)
            {
                throw new InvalidOperationException("An element set already exists with this adapter id and instance identity.");
            }

            // Only the adapter id and instance id are copied; the set does not hold the instance
            // object itself.
            elementSet = new ReportElementSet(instance.DataAdapterId, instance.Id);
            elementSets.Add(elementSet);

            return elementSet;
        }

        /// <summary>
        /// Removes the given element set from this criteria.
        /// </summary>
        /// <param name="elementSet">The element set to remove; cannot be null.</param>
        public void RemoveElementSet(ReportElementSet elementSet)
        {
            if (elementSet == null)
            {
                throw new ArgumentNullException(nameof(elementSet));
            }

            // Removing a set that is not in this criteria does nothing and raises no error.
            elementSets.Remove(elementSet);
        }

        /// <summary>
        /// Gets the element set for the given data instance.  This will be the set with a data source identifier
        /// and instance identity that's compatible with the given instance object.  Returns null if no such data
        /// source exists.
        /// </summary>
        /// <param name="instance">
        ///     The data instance for which to return the associated report element set; cannot be null.
        /// </param>
        /// <returns>
        ///     The report element set, or null if there isn't one currently associated with the given data instance.
        /// </returns>
        public ReportElementSet GetElementSet(DataInstance instance)
        {
            // Returns the first compatible set in list order, so if more than one set is
            // compatible the earlier one always wins.
            return elementSets.FirstOrDefault(es => es.IsInstanceCompatible(instance));
        }

        /// <summary>
        /// Removes the given element identity from this criteria.  If, by removing this element identity, there are
        /// no more element identities in the associated element set, the entire element set will be removed from
        /// this criteria.
        /// </summary>
        /// <param name="instance">The data instance associated with the element identity; cannot be null.</param>
        /// <param name="identity">The element identity to be removed; can be either a global or pod-specific
        /// element identity at any level of granularity; cannot be null.</param>
        /// <returns>True if the identity was successfully removed; false otherwise.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if instance or identity is null.</exception>
        public bool RemoveElementIdentity(DataInstance instance, ReportElementIdentity identity)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            bool result = false;
            ReportElementSet reportElementSet = GetElementSet(instance);
            if (reportElementSet != null)
            {
                // The result here only says whether the identity was found in the set.
                result = reportElementSet.RemoveElementIdentity(identity);

                // Disabled identities count as well, so a set whose identities are all disabled is
                // kept.
                if (!reportElementSet.ElementIdentities(ReportElementFilterOptions.EnabledOrDisabled).Any())
                {
                    // Once the set is empty the result reflects removing the set; it is true
                    // whenever the set was still in the list.
                    result = elementSets.Remove(reportElementSet);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether this and the given other report criteria contain element identities that
        /// have element types in common.
        /// </summary>
        /// <param name="other">
        ///     The other report element set we will compare our element types to; cannot be null.
        /// </param>
        /// <returns>
        ///     True if this and the other contain element identities that mention the same element types.
        /// </returns>
        public bool HasTypesInCommonWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Sets are paired by exact adapter id and instance identity, not by
            // IsInstanceCompatible, so sets that exist on only one side never count as common.
            return this.GetMatchingElementSets(other).Any(t => t.Item1.HasTypesInCommonWith(t.Item2));
        }

        /// <summary>
        /// Removes any element identities from this criteria which contain element types that are also present
        /// in the given criteria.
        /// </summary>
        /// <param name="other">
        ///     The other report criteria whose element types will be compared to our element identities; cannot
        ///     be null.
        /// </param>
        public void RemoveTypesInCommonWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Only sets present in both criteria are touched; sets left empty by this are not
            // removed here, unlike RemoveElementIdentity and Replace.
            var matchingSets = GetMatchingElementSets(other);

            foreach (var setPair in matchingSets)
            {
                setPair.Item1.RemoveTypesInCommonWith(setPair.Item2);
            }
        }

        /// <summary>
        /// Unions this criteria and another, destructively updating this instance of an element set with the results
        /// of the union operation.
        /// </summary>
        /// <param name="other">The criteria to union with this instance.</param>
        public void UnionWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Sets that exist only in the other criteria are not added, so the union works within
            // matching sets; use Combine to keep every set.
            var matchingSets = GetMatchingElementSets(other);

            foreach (var setPair in matchingSets)
            {
                setPair.Item1.UnionWith(setPair.Item2);
            }
        }

        /// <summary>
        /// Creates a new instance of ReportCriteria that represents the union of the two instances of ReportCriteria
        /// passed to this method.
        /// </summary>
        /// <param name="criteriaSets">The collection of criteria to combine.</param>
        /// <returns>The the new instance of ReportCriteria - this operation is non-destructive to its arguments.</returns>
        public static ReportCriteria Combine(params ReportCriteria[] criteriaSets)
        {
            return Combine((IEnumerable<ReportCriteria>)criteriaSets);
        }

        /// <summary>
        /// Creates a new instance of ReportCriteria that represents the union of the two instances of ReportCriteria
        /// passed to this method.
        /// </summary>
        /// <param name="criteriaSets">The collection of criteria to combine.</param>
        /// <returns>The the new instance of ReportCriteria - this operation is non-destructive to its arguments.</returns>
        public static ReportCriteria Combine(IEnumerable<ReportCriteria> criteriaSets)
        {
            // Fails only when the sequence is null or has no items; null criteria inside it are
            // skipped below, so a sequence of nothing but nulls gives an empty result.
            if (criteriaSets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(criteriaSets));
            }

            var combined = new ReportCriteria();

            // Flattens every set from every criteria so that sets for the same source can be
            // merged across inputs.
            IEnumerable<ReportElementSet> elementSets = criteriaSets.Where(cs => cs != null).SelectMany(cs => cs.ElementSets);

            // The anonymous-type key compares AdapterId and InstanceIdentity by value, so for
            // example two inputs that both have a set for adapter A and instance 1 end up as one
            // combined set.
            foreach (var elementSetGroup in elementSets.GroupBy(es => new { es.AdapterId, es.InstanceIdentity }))
            {
                combined.elementSets.Add(ReportElementSet.Combine(elementSetGroup));
            }

            return combined;
        }

        /// <summary>
        /// Pairs each element set of this criteria with the element set of the other criteria that has the same
        /// adapter id and instance identity.
        /// </summary>
        /// <param name="other">The other report criteria.</param>
        /// <returns>The pairs of matching element sets.</returns>
        private IEnumerable<Tuple<ReportElementSet, ReportElementSet>> GetMatchingElementSets(ReportCriteria other)
        {
            // An inner join: a set that has no partner on the other side yields no pair, and more
            // than one match on a key yields a pair for each match.
            return ElementSets.Join(
                other.ElementSets,
                elementSet => new { elementSet.AdapterId, elementSet.InstanceIdentity },
                otherElementSet => new { otherElementSet.AdapterId, otherElementSet.InstanceIdentity },
                (elementSet, otherElementSet) => new Tuple<ReportElementSet, ReportElementSet>(elementSet, otherElementSet));
        }

        /// <summary>
        /// Replaces the given existing element identities with the given new identities across any element sets in this
        /// criteria.
        /// </summary>
        /// <param name="instance">The instance associated with the set; cannot be null.</param>
        /// <param name="existingIdentities">The enumerable set of identities to replace; cannot be null or empty.</param>
        /// <param name="newIdentities">The enumerable of ReportElementIdentity objects that will replace the objects
        /// in the set; can be null, cannot be empty.</param>
        public ReplaceResult Replace(
            DataInstance instance, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            // The instance is not null-checked here; it is passed straight to GetElementSet.
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("The set can't be null or empty", nameof(existingIdentities));
            }

            ReportElementSet elementSet = GetElementSet(instance);
            if (elementSet == null)
            {
                // An instance with no set is reported through the result value instead of an
                // exception.
                return ReplaceResult.NoMatchFound;
            }

            ReplaceResult result = elementSet.Replace(existingIdentities, newIdentities);

            // The set is dropped only when the replace succeeded and left nothing behind, enabled
            // or disabled, keeping the rule that no empty set is kept.
            if (result == ReplaceResult.Success && !elementSet.ElementIdentities(ReportElementFilterOptions.EnabledOrDisabled).Any())
            {
                elementSets.Remove(elementSet);
            }

            return result;
        }

        /// <summary>
        /// Reads the elementSet children of the current criteria element and appends them to any
        /// sets already held; the method does not clear the existing list.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // A self-closing criteria element has no children and no end tag, so Skip alone moves
            // past it and the trailing Read must not run.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            if (reader.NodeType == XmlNodeType.Element)
            {
                reader.ReadStartElement();

                // Reading stops at the first child that is not an elementSet element, and that
                // child is left unread.
                while (reader.MoveToContent() == XmlNodeType.Element && String.CompareOrdinal(reader.Name, "elementSet") == 0)
                {
                    // This call WILL advance us to the next element.
                    var elementSet = new ReportElementSet();
                    elementSet.ReadXml(reader);

                    elementSets.Add(elementSet);
                }
            }

            // If we skip the call to reader.Read, the root element never gets consumed and control never ascends
            // to the top-level reading routine.
            reader.Read();
        }

        /// <summary>
        /// Writes only the child elementSet elements; the enclosing criteria element is written by
        /// the caller, in line with the IXmlSerializable contract.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (ReportElementSet elementSet in elementSets)
            {
                elementSet.WriteXml(writer);
            }
        }

        /// <summary>
        /// Returns null, as IXmlSerializable expects for this method.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Each set is cloned separately so changes to the copy do not reach the sets of this
        /// criteria.
        /// </summary>
        public IReportPartContent DeepClone()
        {
            return new ReportCriteria
            {
                elementSets = new List<ReportElementSet>(this.elementSets.Select(es => es.DeepClone()))
            };
        }

        /// <summary>
        /// Describes only the first element set; any other sets are not shown.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay =>
            elementSets.Count > 0
                ? string.Format("Element count: {0}; Types: {1}", elementSets[0].Count, string.Join(",", elementSets[0].ElementTypes().Select(t => t.Name)))
                : "No element sets";
    }
}
