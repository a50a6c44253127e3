/*
 * Decides whether the explore-cell coordinate action, registered under the id ExploreCell with a
 * selection result, can run for a set of report elements. CanExecute rejects empty input, elements
 * of one excluded known type, repeated element types and calendar elements outside the default
 * time hierarchy. It then requires account, level, version and time types to all be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using Common = ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents an action that allows the user to explore the data for a coordinate.
    /// </summary>
    internal class ExploreCellAction : CoordinateAction
    {
        /// <summary>
        /// Any element whose type has this known element type makes the action unavailable.
        /// </summary>
        private const KnownElementType UnsupportedKnownElementType = (KnownElementType)2;

        public ExploreCellAction()
            : base(new ElvaVio.Common.StringIdentity("ExploreCell"), CoordinateActionResultType.Selection, Strings.ExploreCellActionDisplayName, Strings.ExploreCellProgressStatusText)
        {
        }

        public override bool CanExecute(IEnumerable<ReportElement> elements)
        {           
            if (elements.IsNullOrEmpty())
            {
                return false;
            }

            var distinctElementTypes = new HashSet<PlanningElementTypeIdentity>();

            foreach (var element in elements)
            {
                var type = element.Id.ElementType;

                if (type.KnownElementType == UnsupportedKnownElementType)
                {
                    return false;
                }

                // Types whose id is not a PlanningElementTypeIdentity skip the duplicate check and
                // never count toward the required types.
                var id = type.Id as PlanningElementTypeIdentity;

                // Only support 1 element of each type.
                if (id != null && !distinctElementTypes.Add(id))
                {
                    return false;
                }

                var calendarElement = element as ReportCalendarElement;

                // Only times of the default time hierarchy are supported.
                if(calendarElement != null)
                {
                    // A missing hierarchy identity yields null, which is not false, so such
                    // elements pass.
                    if (calendarElement.DurationType.TimeHierarchyIdentity?.IsDefault == false)
                    {
                        return false;
                    }
                }
            }

            // For example, account, level, version and time present gives true, while a set
            // missing version gives false.
            return elementsRequiredToExplore.All(requiredType => distinctElementTypes.Select(t => t.EntityType).Contains(requiredType));
        }

        private static readonly EntityType[] elementsRequiredToExplore = { EntityType.Account, EntityType.Level, EntityType.Version, EntityType.Time };
    }
}
