using System;
using System.Linq;
using System.Globalization;

using DimensionResponse = ElvaVio.Planning.Client.Dimension;
using DimensionValue = ElvaVio.Planning.Client.DimensionValue;
using Common = ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Wrapper for a dimension or a dimension value.
    /// </summary>
    public class DimensionElement : PlanningElement
    {
        /// <summary>
        /// Label IDs 0, 1, 2 and 10 are answered here; every other ID falls through to the base
        /// class in GetLabelValue.
        /// </summary>
        private const int DisplayNameLabelId = 0;
        private const int CodeLabelId = 1;
        private const int OriginalNameLabelId = 2;
        private const int ShortNameLabelId = 10;

        public string Code { get; }

        /// <summary>
        /// Falls back to OriginalName when no display name was supplied, so Name, the display label
        /// and the review name are never null for value elements, whose constructors reject an
        /// empty name.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(displayName) ? OriginalName : displayName; }
        }

        public override string Name
        {
            get { return DisplayName; }
        }

        public string OriginalName { get; }

        private readonly bool isType;
        private const string TypeElementId = "0";
        private readonly string reviewName;
        private readonly string typeReviewName;
        private readonly string displayName;

        private string ShortName { get; }

        public bool HasChildren { get; }

        public override bool IsType => isType;

        public override string ReviewName => reviewName;

        /// <summary>
        /// Wraps a value returned by the planning service. The base call checks the value for null
        /// before its Id, Name and Description are read, so a null value raises
        /// ArgumentNullException rather than NullReferenceException.
        /// </summary>
        public DimensionElement(DimensionValue responseDimensionValue, PlanningElementType elementType)
            : base(elementType, ElvaVio.Common.GeneralUtility.CheckNotNull(responseDimensionValue, "responseDimensionValue").Id, responseDimensionValue.Name, responseDimensionValue.Description)
        {
            if (string.IsNullOrEmpty(responseDimensionValue.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseDimensionValue");
            }

            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }

            ShortName = responseDimensionValue.ShortName;
            // DimensionValues is enumerated here, so it must not be null; Count() walks the whole
            // sequence just to learn whether any child exists.
            HasChildren = responseDimensionValue.DimensionValues.Count() > 0;
            Code = responseDimensionValue.Code;
            displayName = responseDimensionValue.DisplayName;

            OriginalName = responseDimensionValue.Name;
            // Computed after displayName and Code are set, because DisplayName reads displayName
            // and the review name combines it with the code.
            reviewName = GetReviewName(DisplayName, this.Code);
        }

        /// <summary>
        /// Builds the rollup element that stands for the whole dimension. Every dimension shares
        /// the id "0", so the type in the identity is what tells them apart.
        /// </summary>
        public DimensionElement(DimensionResponse responseDimension, PlanningElementType elementType)
            : base(new TypeElementIdentity(TypeElementId, elementType), ElvaVio.Common.GeneralUtility.CheckNotNull(responseDimension, "responseDimension").Name, null)
        {
            ShortName = responseDimension.ShortName;
            OriginalName = responseDimension.Name;
            HasChildren = responseDimension.DimensionValues.Count() > 0;

            //We define IsType for the type element for dimension
            this.isType = true;

            // Code is never assigned in this constructor, so it stays null and the review name is
            // built from the rollup text alone.
            typeReviewName = string.Format(CultureInfo.CurrentCulture, Strings.RollupElementFormat, base.ReviewName);
            this.reviewName = GetReviewName(typeReviewName, this.Code);
        }



        /// <summary>
        /// Constructs a new dimension element from the provided information.
        /// </summary>
        /// <param name="elementId">The dimension element ID.</param>
        /// <param name="elementName">The dimension element name.</param>
        /// <param name="theType">The dimension element type.</param>
        /// <param name="isUncategorized">Indicates whether this dimension element should be identified as an uncategorized element or not.</param>
        public DimensionElement(string elementId, string elementName, PlanningElementType theType, bool isUncategorized)
            : this(elementId, elementName, null, null, null, theType, isUncategorized)
        {
        }

        /// <summary>
        /// Constructs a new dimension element from the provided information.
        /// </summary>
        /// <param name="elementId">The dimension element ID.</param>
        /// <param name="elementName">The dimension element name.</param>
        /// <param name="elementShortName">The dimension element short name.</param>
        /// <param name="displayName">The dimension element display name.</param>
        /// <param name="code">The dimension element code.</param>
        /// <param name="theType">The dimension element type.</param>
        /// <param name="isUncategorized">Indicates whether this dimension element should be identified as an uncategorized element or not.</param>
        public DimensionElement(string elementId, string elementName, string elementShortName, string displayName, string code, PlanningElementType theType, bool isUncategorized)
            : base(theType, elementId, elementName, elementName, isUncategorized)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", "elementName");
            }

            if (theType == null)
            {
                throw new ArgumentNullException("theType");
            }

            ShortName = elementShortName;
            Code = code;
            this.displayName = displayName;

            OriginalName = elementName;
            reviewName = GetReviewName(this.DisplayName, this.Code);
        }

        /// <summary>
        /// Retrieves a label of the element. Unsupported label IDs are delegated to the base class.
        /// </summary>
        /// <param name="labelId">The label ID to retrieve.</param>
        /// <returns>The value of the label.</returns>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case DisplayNameLabelId:
                    return this.DisplayName;
                case CodeLabelId:
                    return this.Code;
                case OriginalNameLabelId:
                    return this.OriginalName;
            }

            // Kept outside the switch. A missing short name falls back to Name, so this label
            // never comes back empty unless Name does.
            if(labelId == ShortNameLabelId)
            {
                return !string.IsNullOrEmpty(ShortName) ? ShortName : this.Name;
            }

            return base.GetLabelValue(labelId);
        }
    }
}
