/*
 * Adds and removes element identities in one data instance's element set within a criteria
 * definition, and switches the definition's criteria on. Execute first keeps a deep clone of the
 * existing criteria and the enabled flag. It creates empty criteria if there are none, then
 * applies additions before removals. Revert puts back both the cloned criteria, which may be null,
 * and the flag.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class AddRemoveElementsAction : ReversibleAction
    {
        private readonly DataInstance dataInstance;
        private readonly ICriteriaDefinition definition;
        private readonly IEnumerable<ReportElementIdentity> addElements;
        private readonly IEnumerable<ReportElementIdentity> removeElements;
        /// <summary>
        /// Deep clone of the criteria before Execute, or null when there were none; Revert assigns
        /// it back as is.
        /// </summary>
        private ReportCriteria originalCriteria;
        private bool originalIsCriteriaEnabled;

        public AddRemoveElementsAction(DataInstance dataInstance, ICriteriaDefinition definition,
            IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.addElements = addElements;
            this.removeElements = removeElements;
        }

        protected override ActionResult ExecuteInternal()
        {
            // The criteria are cloned before they change, so Revert can put back exactly what was
            // there.
            this.originalCriteria = definition.Criteria?.DeepClone() as ReportCriteria;
            this.originalIsCriteriaEnabled = definition.IsCriteriaEnabled;

            if (definition.Criteria == null)
                definition.Criteria = new ReportCriteria();

            definition.IsCriteriaEnabled = true;
            // May be null when the instance has no element set yet; one is created only if there
            // is something to add.
            var elementSet = definition.Criteria.GetElementSet(dataInstance);

            if (!addElements.IsNullOrEmpty())
            {
                elementSet = elementSet ?? definition.Criteria.AddElementSet(dataInstance);
                foreach (var identity in addElements)
                {
                    // The false argument is passed as given for every added identity.
                    elementSet.AddElementIdentity(identity, false);
                }
            }

            // Removal needs an existing set, so with nothing added and no set this step is
            // skipped. Because additions run first, an identity in both lists ends up removed.
            if (elementSet != null && !removeElements.IsNullOrEmpty())
            {
                foreach (var identity in removeElements)
                {
                    elementSet.RemoveElementIdentity(identity);
                }
            }

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            // Reassigns the clone itself, so the definition returns to exactly the pre-Execute
            // criteria object graph, or to null.
            definition.Criteria = this.originalCriteria;
            definition.IsCriteriaEnabled = this.originalIsCriteriaEnabled;
            return ActionResult.Success;
        }
    }
}
