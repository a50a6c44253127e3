/*
 * Sets a criteria definition's enabled flag and keeps the flag's prior value, read at Execute
 * time, so Revert can put it back. Before any Execute that stored value is false, and a null
 * definition throws ArgumentNullException.
 */
using System;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class EnableCriteriaAction : ReversibleAction
    {
        private readonly ICriteriaDefinition definition;
        private readonly bool enabled;
        private bool previousEnabled;

        public EnableCriteriaAction(ICriteriaDefinition definition, bool enabled)
        {
            this.definition = definition ?? throw new ArgumentNullException("definition");
            this.enabled = enabled;
        }

        protected override ActionResult ExecuteInternal()
        {
            this.previousEnabled = this.definition.IsCriteriaEnabled;
            this.definition.IsCriteriaEnabled = this.enabled;
            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            this.definition.IsCriteriaEnabled = this.previousEnabled;
            return ActionResult.Success;
        }
    }
}
