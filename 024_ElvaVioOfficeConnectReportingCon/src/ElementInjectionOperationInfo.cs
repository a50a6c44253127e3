namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using global::System;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Holds information about the operation that would occur when injecting an element with a type that matches the one held
    /// by this object.
    /// </summary>
    internal class ElementInjectionOperationInfo : CriteriaOperationInfo
    {
        /// <summary>
        /// Get-only, so the injection decision is fixed at construction and cannot drift from the
        /// change and omission flags passed to the base class.
        /// </summary>
        public Boolean RequiresInjection { get; }
        /// <summary>
        /// Stored as given without a null check; callers must not assume an identity is present.
        /// </summary>
        public ReportElementIdentity InjectedIdentity { get; }
        public ReportElementType AssociatedType { get; }

        /// <param name="requiresChanges">
        /// Indicates whether the cell has changed since the last refresh.
        /// </param>
        /// <param name="requiresInjection">
        /// Indicates whether <see cref="ElementInjectionValueOperation.ShouldInject"/> is set to <see cref="true"/> for this element
        /// type.
        /// </param>
        /// <param name="operationRequired">
        /// Indicates whether <see cref="ElementInjectionValueOperation.ShouldOmit"/> is set to <see cref="false"/> for this element
        /// type.
        /// </param>
        public ElementInjectionOperationInfo(Boolean requiresChanges, Boolean requiresInjection, Boolean operationRequired,
            ReportElementIdentity injectedIdentity, ReportElementType associatedType) :
            base(requiresChanges, operationRequired)
        {
            // Base values are set before this body runs; the three assignments here are
            // independent, so their order does not matter.
            this.RequiresInjection = requiresInjection;
            this.InjectedIdentity = injectedIdentity;
            this.AssociatedType = associatedType;
        }
    }
}
