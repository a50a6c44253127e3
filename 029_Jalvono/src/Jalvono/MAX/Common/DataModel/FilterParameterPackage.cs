/*
 * Groups filter conditions over ReviewFilterField with an optional predefined filter type and a
 * section id. IsSectionBasedFilter is true only when a predefined type is set and SectionId is not
 * null, not empty and not the all-zero GUID text.
 */
using System;
using System.Collections.ObjectModel;

namespace Jalvono.MAX.Common.DataModel
{
    [Serializable]
    public class FilterParameterPackage
    {
        public FilterParameterPackage()
        {
            // Starts empty so callers can add conditions without a null check.
            Filters = new Collection<FilterParameter<ReviewFilterField>>();
        }

        public PredefinedFilterType? PredefinedFilterType { get; set; }
        public System.Collections.Generic.IList<FilterParameter<ReviewFilterField>> Filters { get; set; }
        public String SectionId { get; set; }

        public bool IsSectionBasedFilter
        {
            get
            {
                if (!PredefinedFilterType.HasValue)
                    return false;

                if (String.IsNullOrEmpty(SectionId))
                    return false;

                if ("00000000-0000-0000-0000-000000000000" == SectionId)
                    return false;

                return true;
            }
        }
    }
}
