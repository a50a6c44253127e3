using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    ///     Every calendar contains one default time hierarchy, every other hierarchy is optional.
    /// </summary>
    public abstract class TimeHierarchyIdentity : EntityIdentity
    {
        /// <summary>
        /// isDefault marks the calendar's single default hierarchy. All other hierarchies pass
        /// false.
        /// </summary>
        protected TimeHierarchyIdentity(Boolean isDefault)
        {
            IsDefault = isDefault;
        }

        public Boolean IsDefault { get; }
    }
}
