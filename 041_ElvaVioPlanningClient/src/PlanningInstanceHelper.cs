/*
 * Turns a tree of Planning.Client.Instance records into T objects. It keeps only the instances
 * that pass the caller's isValid check and the lock and password rules, and rebuilds the hierarchy
 * among the kept ones. The recursive iterator visits each instance and then its Instances list. A
 * skipped instance hands its kept descendants up to the nearest kept ancestor, or to the top-level
 * result if there is none. SessionTimeout is set as a side effect of that walk.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public class PlanningInstanceHelper<T> where T : Instance<T>
    {
        private const String SAMLOption = "SAML";
        private const String NorlelixOption = "NORLELIX";
        private readonly Func<Planning.Client.Instance, T> createInstance;
        private readonly Func<Planning.Client.Instance, bool> isValid;

        /// <summary>
        /// Set from the last instance marked IsDefault that the walk visits. It keeps its default
        /// value if none is visited or if the returned sequence is never enumerated.
        /// </summary>
        public int SessionTimeout { get; private set; }

        public PlanningInstanceHelper(Func<Planning.Client.Instance, T> createInstance, Func<Planning.Client.Instance, bool> isValid)
        {
            this.createInstance = createInstance ?? throw new ArgumentNullException("createInstance");
            this.isValid = isValid ?? throw new ArgumentNullException("isValid");
        }

        /// <summary>
        /// Gets the available instances.
        /// </summary>
        /// <param name="instances">The instances.</param>
        /// <returns></returns>
        public IEnumerable<T> GetAvailableInstances(IEnumerable<Planning.Client.Instance> instances)
        {
            if (instances == null)
            {
                throw new ArgumentNullException("instances");
            }

            // This method is not itself an iterator, so the null check above runs at call time,
            // while the walk is deferred until the caller enumerates.
            return GetAvailableInstances(instances, null);
        }

        /// <summary>
        /// parent is the nearest kept ancestor, or null at top level. Example: an invalid top-level
        /// A holds a valid B, which holds a valid C. C is added to B, and B is yielded because A
        /// produced no object.
        /// </summary>
        private IEnumerable<T> GetAvailableInstances(IEnumerable<Planning.Client.Instance> instances, T parent)
        {
            foreach (Planning.Client.Instance instance in instances)
            {
                T pinstance = null;

                if (instance.IsDefault)
                {
                    SessionTimeout = instance.SessionTimeout;
                }

                if (IsValidInstance(instance))
                {
                    pinstance = createInstance(instance);
                }

                var parentInstance = pinstance ?? parent;
                foreach (T childInstance in GetAvailableInstances(instance.Instances, parentInstance))
                {
                    if (parentInstance == null)
                    {
                        yield return childInstance;
                    }
                    else
                    {
                        parentInstance.AddChild(childInstance);
                    }
                }

                // A kept instance is attached or yielded only after its descendants have been
                // added to it, so callers receive fully built subtrees.
                if (pinstance != null)
                {
                    if (parent == null)
                    {
                        yield return pinstance;
                    }
                    else
                    {
                        parent.AddChild(pinstance);
                    }

                    pinstance = null;
                }
            }
        }

        private static bool IsSAML(Planning.Client.Instance instance)
        {
            return instance.Options.Contains(SAMLOption, StringComparison.Ordinal);
        }

        private static bool IsNorlelix(Planning.Client.Instance instance)
        {
            return instance.Options.Contains(NorlelixOption, StringComparison.Ordinal);
        }

        private bool IsValidInstance(Planning.Client.Instance instance)
        {
            // A locked user is always excluded; an expired password is let through only when the
            // SAML or NORLELIX option is present.
            return isValid(instance) && !instance.UserLocked && (!instance.PasswordExpired || IsSAML(instance) || IsNorlelix(instance));
        }
    }
}
