/*
 * Filter comparison operators with display text. Members get implicit values in order, from Equals
 * = 0 to StartsWith = 10, so inserting or reordering members shifts every later number.
 */
using System.ComponentModel;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide {
    public enum FilterOperatorType {
        /// <summary>
        /// The six comparison operators display as symbols, and the text operators that follow
        /// display their own names.
        /// </summary>
        [Description("=")]
        Equals,
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterThanOrEqual,
        [Description("<")]
        LessThan,
        [Description("<=")]
        LessThanOrEqual,
        [Description("<>")]
        NotEqual,
        [Description( "Contains" )]
        Contains,
        [Description( "Except" )]
        Except,
        [Description( "EndsWith" )]
        EndsWith,
        [Description( "NotEndsWith" )]
        NotEndsWith,
        [Description( "StartsWith" )]
        StartsWith
    }
}
