// Stand-in for the StartupObjectAttribute of the Visual Studio Tools for Office runtime. The
// runtime cannot run here; the attribute only marks the add-in's start class.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>
    /// Marks the class the runtime starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartupObjectAttribute"/> class.
        /// </summary>
        /// <param name="order">The order in which the runtime starts the marked classes.</param>
        public StartupObjectAttribute(int order)
        {
            this.Order = order;
        }

        /// <summary>
        /// Gets the order in which the runtime starts the marked classes.
        /// </summary>
        public int Order { get; }
    }
}
