/*
 * Provides the base report element for planning data, wrapping a planning element identity with a
 * name and description. The public constructors build the identity from an id and a
 * PlanningElementType through PlanningElementIdentity.CreateIdentity, with the uncategorized flag
 * false unless one is given. The internal constructor accepts an identity that is already built,
 * as PlanningElementFactory.CreateContextElement does for context identities. Every constructor
 * rejects a null or empty name. Label lookups answer Name and Code here and pass all other labels
 * to the base class.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    using ElvaVio.Common;

    /// <summary>
    /// Represents an planning base element in the report.
    /// </summary>
    [DebuggerDisplay("{GetType().Name,nq}: {Id}|{Name}")]
    [DebuggerTypeProxy(typeof(TypeDebugView))]
    public class PlanningElement : ReportElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningElement"/> class.
        /// </summary>
        /// <param name="elementId">The unique identifier of the element.</param>
        /// <param name="planningElementType">The report element type.</param>
        /// <param name="name">The element name.</param>
        /// <param name="description">The element description.</param>
        public PlanningElement(string elementId, PlanningElementType planningElementType, string name, string description)
            : base(PlanningElementIdentity.CreateIdentity(elementId, planningElementType, false), name, description)
        {
            // These checks run only after the base constructor has already received the identity
            // built from the arguments. So CreateIdentity sees a null type before the null check
            // here does.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (planningElementType == null)
            {
                throw new ArgumentNullException(nameof(planningElementType));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="P:PlanningElement"/> class.
        /// </summary>
        /// <param name="theType">The report element type.</param>
        /// <param name="elementId">The unique identifier of the element.</param>
        /// <param name="name">The element name.</param>
        /// <param name="description">The element description.</param>
        public PlanningElement(PlanningElementType theType, string elementId, string name, string description)
            : base(PlanningElementIdentity.CreateIdentity(elementId, theType, false), name, description)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (theType == null)
            {
                throw new ArgumentNullException(nameof(theType));
            }
        }

        /// <summary>
        /// Same as the overload above, but passes isUncategorized through to the identity.
        /// </summary>
        public PlanningElement(PlanningElementType theType, string elementId, string name, string description, bool isUncategorized)
            : base(PlanningElementIdentity.CreateIdentity(elementId, theType, isUncategorized), name, description)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (theType == null)
            {
                throw new ArgumentNullException(nameof(theType));
            }
        }

        internal PlanningElement(ReportElementIdentity id, string name, string description)
            : base(id, name, description)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
        }

        /// <summary>
        /// Null when Id is an identity of another class, because the cast uses as.
        /// </summary>
        internal PlanningElementIdentity PlanningElementIdentity => Id as PlanningElementIdentity;

        /// <summary>
        /// Likewise null when the identity's element type is not a PlanningElementType.
        /// </summary>
        internal PlanningElementType PlanningElementType => Id.ElementType as PlanningElementType;

        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case BuiltInLabel.Name:
                    return Name;
                case BuiltInLabel.Code:
                    return PlanningElementIdentity.Id;
                default:
                    return base.GetLabelValue(labelId);
            }
        }

        /// <summary>
        /// Helper for subclasses. A null or empty code returns the display name unchanged.
        /// Otherwise both values go into Strings.ReviewNameWithCodeFormat, formatted with the
        /// current culture, with the display name as the first argument and the code as the second.
        /// </summary>
        protected static string GetReviewName(string displayName, string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return displayName;
            }
            return string.Format(CultureInfo.CurrentCulture, Strings.ReviewNameWithCodeFormat, displayName, code);
        }
    }
}
