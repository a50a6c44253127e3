/*
 * Gives a debugger a flat list of an object's public instance properties with their current
 * values, read through reflection each time the list is fetched; a null target yields an empty
 * list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ElvaVio.Common
{
    /// <summary>
    /// A debugger view (for <see cref="DebuggerTypeProxyAttribute"/>) that lists the public
    /// properties of the object with their values.
    /// </summary>
    public sealed class TypeDebugView
    {
        private readonly object target;

        public TypeDebugView(object target)
        {
            this.target = target;
        }

        /// <summary>
        /// RootHidden shows the pairs directly under the object instead of under a Properties node;
        /// indexers are skipped because GetValue without index arguments throws for them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public KeyValuePair<string, object>[] Properties =>
            this.target == null
                ? new KeyValuePair<string, object>[0]
                : this.target.GetType()
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(property => property.GetIndexParameters().Length == 0)
                    .Select(property => new KeyValuePair<string, object>(property.Name, property.GetValue(this.target)))
                    .ToArray();
    }
}
