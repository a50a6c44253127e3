/*
 * Describes an action that can be run on report coordinates: its identity, the kind of result it
 * produces, a display name and an optional progress text. The four-argument constructor first runs
 * the three-argument one, then also requires a progress text. CanExecute accepts any set of
 * elements, and subclasses can override it to narrow that.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class CoordinateAction
    {
        /// <summary>
        /// Identity and display name go through the Throw helpers, and their return values are what
        /// gets stored. The result type is taken without a check.
        /// </summary>
        public CoordinateAction(Identity identity, CoordinateActionResultType type, string displayName)
        {
            ResultType = type;
            Identity = Throw.IfNull(identity, nameof(identity));
            DisplayName = Throw.IfNullOrEmpty(displayName, nameof(displayName));
        }

        public CoordinateActionResultType ResultType { get; }

        public Identity Identity { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Only the four-argument constructor sets this, so it stays null on actions built with the
        /// three-argument constructor.
        /// </summary>
        public string ProgressStatusText { get; }

        public CoordinateAction(Identity identity, CoordinateActionResultType type, string displayName,
            string progressStatus) : this(identity, type, displayName)
        {
            ProgressStatusText = Throw.IfNullOrEmpty(progressStatus, nameof(progressStatus));
        }

        /// <summary>
        /// The base version ignores the elements and returns true.
        /// </summary>
        public virtual Boolean CanExecute(IEnumerable<ReportElement> elements)
        {
            return true;
        }
    }
}
