/*
 * Extends the expand input with the elements to expand to a level and, optionally, the element
 * currently in focus.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ExpandToLevelClientInput : ExpandClientInput
    {
        #region Public Properties

        public IEnumerable<ElementInfo> Elements { get; }
        public ElementInfo CurrentElement { get; }
        /// <summary>
        /// CurrentLevel and ExcludeIntermediateGenerations are read live from HierarchyOptions
        /// rather than stored. They therefore always match the options given to the base
        /// constructor, which has already rejected null options.
        /// </summary>
        public int CurrentLevel => HierarchyOptions.Depth;
        public bool ExcludeIntermediateGenerations => HierarchyOptions.ExcludeIntermediateGenerations;

        #endregion

        #region Constructors
        
        public ExpandToLevelClientInput(IEnumerable<ElementInfo> elements, ILocationInfo expandLocation, HierarchyOptions hierarchyOptions, bool isDescendant,
            LocationOverrideInfo overrideInfo) : base(expandLocation, hierarchyOptions, isDescendant, overrideInfo)
        {
            // Elements is stored without a check and may be null.
            Elements = elements;
        }

        /// <summary>
        /// Chains to the five-argument form, then adds the current element, which is also
        /// unchecked.
        /// </summary>
        public ExpandToLevelClientInput(IEnumerable<ElementInfo> elements, ElementInfo currentElement, ILocationInfo expandLocation, HierarchyOptions hierarchyOptions,
            bool isDescendant, LocationOverrideInfo overrideInfo) : this(elements, expandLocation, hierarchyOptions, isDescendant, overrideInfo)
        {
            CurrentElement = currentElement;
        }

        #endregion
    }
}
