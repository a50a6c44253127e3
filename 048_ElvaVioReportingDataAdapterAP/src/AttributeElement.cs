namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Planning.Client;

    /// <summary>
    /// Contains a Attribute element from the Planning API.
    /// </summary>
    public class AttributeElement : PlanningElement
    {
        /// <summary>
        /// Every attribute-type element shares this id; uniqueness comes from the element type it
        /// is paired with.
        /// </summary>
        private const string TypeElementId = "0";

        private readonly bool isType;
        private readonly string typeReviewName;
        private readonly string displayName;
        private readonly string reviewName;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeElement"/> class.
        /// </summary>
        /// <param name="responseAttributeValue">The Attribute Value element contained in a Planning retrieve Attributes output object.</param>
        /// <param name="elementType">The subtype of element.</param>
        public AttributeElement(AttributeValue responseAttributeValue, PlanningElementType elementType)
            : base(elementType, (responseAttributeValue ?? throw new ArgumentNullException("responseAttributeValue")).Id, responseAttributeValue.Name, responseAttributeValue.Name)
        {
            // Checked after the base constructor has already received the name.
            if (string.IsNullOrEmpty(responseAttributeValue.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseAttributeValue");
            }

            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }

            this.Code = responseAttributeValue.Code;
            this.displayName = responseAttributeValue.DisplayName;
            this.OriginalName = responseAttributeValue.Name;
            // Uses DisplayName, which falls back to the original name when the display name is
            // empty.
            this.reviewName = PlanningElement.GetReviewName(this.DisplayName, this.Code);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeElement"/> class.
        /// </summary>
        /// <param name="responseAttribute">Attribute element contained in a Planning retrieve Attributes output object.</param>
        /// <param name="elementType">Attribute element type.</param>
        public AttributeElement(Planning.Client.Attribute responseAttribute, PlanningElementType elementType)
            : base(new TypeElementIdentity(TypeElementId, elementType), (responseAttribute ?? throw new ArgumentNullException("responseDimensionValue")).Name, null)
        {
            // Marks the attribute itself as a type, unlike value elements which leave isType
            // false.
            this.isType = true;
            // Wraps the base review name in the rollup format; Code is never set by this
            // constructor, so it stays null.
            this.typeReviewName = string.Format(CultureInfo.CurrentCulture, Strings.RollupElementFormat, base.ReviewName);
            this.OriginalName = responseAttribute.Name;
            // Code is null here, so the review name is built from the rollup text alone.
            this.reviewName = PlanningElement.GetReviewName(this.typeReviewName, this.Code);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeElement"/> class.
        /// </summary>
        /// <param name="id">Unique identifier for this instance.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="code">Attribute value code.</param>
        /// <param name="displayName">Name of the attribute.</param>
        /// <param name="theType">List of values for the element.</param>
        /// <param name="isUncategorized">A value indicating whether this is an uncategorized attribute value.</param>
        public AttributeElement(string id, string name, string code, string displayName, PlanningElementType theType, bool isUncategorized)
            : base(theType, id, name, name, isUncategorized)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            if (theType == null)
            {
                throw new ArgumentNullException("theType");
            }

            this.Code = code;
            this.displayName = displayName;
            this.OriginalName = name;
            this.reviewName = PlanningElement.GetReviewName(this.DisplayName, this.Code);
        }

        /// <summary>
        /// Gets the Attribute value code.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Gets the internal name of the attribute.
        /// </summary>
        public string DisplayName
        {
            // An empty or null display name falls back to the service's original name.
            get { return string.IsNullOrEmpty(this.displayName) ? this.OriginalName : this.displayName; }
        }

        /// <inheritdoc/>
        public override string Name
        {
            // Name reports the display name, not the name passed to the base constructor; use
            // OriginalName for the service's own name.
            get { return this.DisplayName; }
        }

        /// <summary>
        /// Gets the actual name of the attribute.
        /// </summary>
        /// <remarks>
        /// This is the exact name that Planning has internally. We need it because exclusion
        /// expressions need this exact name regardless of localized display name.
        /// </remarks>
        public string OriginalName { get; }

        /// <inheritdoc/>
        public override string ReviewName
        {
            get { return this.reviewName; }
        }

        /// <inheritdoc/>
        public override bool IsType
        {
            get { return this.isType; }
        }

        /// <inheritdoc/>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                // Labels 0 to 2 give display name, code and original name; other ids defer to the
                // base.
                case 0: return this.DisplayName;
                case 1: return this.Code;
                case 2: return this.OriginalName;
                default: return base.GetLabelValue(labelId);
            }
        }
    }
}
