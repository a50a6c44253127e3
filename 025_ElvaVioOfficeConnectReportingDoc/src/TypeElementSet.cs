/*
 * Holds the identities of one report element type, each mapped to its info object. It keeps
 * running counts of enabled and injected infos, so HasEnabledIdentites and HasInjectedIdentites
 * answer without scanning. Add, Remove and EnableElementIdentity update those counts alongside the
 * map; setting an info's Enabled any other way leaves enabledIdentitesCount out of step. Add
 * rejects any identity whose type differs from ElementType. DeepClone builds new info objects, so
 * enabling in the clone does not touch the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    internal class TypeElementSet : IEnumerable<KeyValuePair<ReportElementIdentity, ReportElementIdentityInfo>>, IDeepCloneable<TypeElementSet>
    {
        /// <summary>
        /// RootHidden makes the debugger show the entries directly under the set instead of under
        /// this field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private readonly IDictionary<ReportElementIdentity, ReportElementIdentityInfo> elementIdentities = new Dictionary<ReportElementIdentity, ReportElementIdentityInfo>();

        /// <summary>
        /// Starts empty. The type given here is fixed for the set's life, and every later Add must
        /// match it.
        /// </summary>
        public TypeElementSet(ReportElementType elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }
            this.ElementType = elementType;
        }

        // Constructs a TypeElementSet with the given identities
        internal TypeElementSet(ReportElementType elementType, IDictionary<ReportElementIdentity, ReportElementIdentityInfo> elementIdentities)
            : this(elementType)
        {
            if (elementIdentities == null)
            {
                throw new ArgumentNullException("elementIdentities");
            }

            // Entries go through Add, so the type check, the duplicate check and both counters
            // apply to them too.
            foreach (var kvp in elementIdentities)
            {
                Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Counts the stored infos whose Enabled is true.
        /// </summary>
        private int enabledIdentitesCount = 0;
        /// <summary>
        /// Counts the stored infos whose Injected is true. It changes only on Add and Remove.
        /// </summary>
        private int injectedIdentitesCount = 0;

        public int Count
        {
            get
            {
                return this.elementIdentities.Count;
            }
        }

        public ReportElementType ElementType { get; }

        public bool HasEnabledIdentites
        {
            get
            {
                return enabledIdentitesCount > 0;
            }
        }

        public bool HasInjectedIdentites
        {
            get
            {
                return injectedIdentitesCount > 0;
            }
        }

        public void Add(ReportElementIdentity elementIdentity, ReportElementIdentityInfo elementInfo)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException("elementIdentity");
            }

            if (elementInfo == null)
            {
                throw new ArgumentNullException("elementInfo");
            }

            // Keeps the set to one type, which TypeElementSetCollection relies on when it files
            // the set under ElementType.
            if (!this.ElementType.Equals(elementIdentity.ElementType))
            {
                throw new InvalidOperationException("The element's type doesn't match the collection's element type");
            }

            // Dictionary.Add throws on a duplicate identity before the counters move, so a failed
            // add leaves the counts as they were.
            this.elementIdentities.Add(elementIdentity, elementInfo);
            if (elementInfo.Enabled)
            {
                enabledIdentitesCount++;
            }
            // An info that is both enabled and injected is counted in both counters.
            if (elementInfo.Injected)
            {
                injectedIdentitesCount++;
            }
        }

        public bool Remove(ReportElementIdentity elementIdentity)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException("elementIdentity");
            }

            ReportElementIdentityInfo elementInfo;
            // An identity that is not present returns false and leaves the counters unchanged.
            if (!elementIdentities.TryGetValue(elementIdentity, out elementInfo))
            {
                return false;
            }
            // Uses the stored info's current flags, which EnableElementIdentity keeps in step with
            // the counter, so nothing is subtracted twice.
            if (elementInfo.Enabled)
            {
                enabledIdentitesCount--;
            }
            if (elementInfo.Injected)
            {
                injectedIdentitesCount--;
            }
            // The key was just found, so this returns true.
            return this.elementIdentities.Remove(elementIdentity);
        }

        public bool TryGetValue(ReportElementIdentity key, out ReportElementIdentityInfo value)
        {
            return this.elementIdentities.TryGetValue(key, out value);
        }

        /// <summary>
        /// An identity that is not present throws ArgumentException here, whereas Remove returns
        /// false.
        /// </summary>
        public void EnableElementIdentity(ReportElementIdentity identity, bool enable)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            ReportElementIdentityInfo elementInfo;
            if (!elementIdentities.TryGetValue(identity, out elementInfo))
            {
                throw new ArgumentException("The identity doesn't exist in the collection", "identity");
            }

            // The counter moves only when the flag actually flips. For example, enabling an
            // already enabled identity leaves the count at its old value.
            if (elementInfo.Enabled && !enable)
            {
                enabledIdentitesCount--;
            }
            else if (!elementInfo.Enabled && enable)
            {
                enabledIdentitesCount++;
            }
            // Set only after the comparison above, which needs the old value.
            elementInfo.Enabled = enable;
        }

        public IEnumerator<KeyValuePair<ReportElementIdentity, ReportElementIdentityInfo>> GetEnumerator()
        {
            // Returns the dictionary's own enumerator, so an Add or Remove during the loop makes
            // it throw. EnableElementIdentity does not touch the dictionary and is allowed.
            return this.elementIdentities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public TypeElementSet DeepClone()
        {
            // Rebuilds the set through Add, so the clone's counters are recomputed from its own
            // infos.
            var elementSetClone = new TypeElementSet(this.ElementType);
            foreach (var kvp in this.elementIdentities)
            {
                // Makes a fresh info from the stored Identity and Enabled. The keys are passed
                // over as they are.
                elementSetClone.Add(kvp.Key, new ReportElementIdentityInfo(kvp.Value.Identity, kvp.Value.Enabled));
            }
            return elementSetClone;
        }
    }
}
