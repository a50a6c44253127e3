/*
 * Carries the inputs for creating a predefined filter: its type, a content section name and id, a
 * user name, three dates and a free-text custom value, each settable on its own.
 */
using System;

namespace Jalvono.MAX.Common.DataModel
{
    public class CreatePredefinedFilterRequest
    {
        #region PROPERTIES
        public PredefinedFilterType FilterType { get; set; }

        public string ContentSectionName { get; set; }

        public string SectionId { get; set; }

        public string UserName { get; set; }

        public DateTime DateAfter { get; set; }

        public DateTime DateBefore { get; set; }

        public DateTime DateSpecific { get; set; }

        public string CustomValue { get; set; }

        #endregion PROPERTIES END
    }
}
