/*
 * Defines the "ShowDetails" coordinate action, which produces a cell result and can run only when
 * at least one report element is given.
 */
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
    internal class ShowDetailsAction : CoordinateAction
    {
        public ShowDetailsAction() : base(new StringIdentity("ShowDetails"), CoordinateActionResultType.Cell, Strings.ShowDetailsActionDisplayName)
        {
        }

        public override bool CanExecute(IEnumerable<ReportElement> elements)
        {
            return elements != null && elements.Any();
        }
    }
}
