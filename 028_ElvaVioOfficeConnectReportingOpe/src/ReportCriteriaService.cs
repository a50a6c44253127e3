using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides a base implementation for reading and updating report criteria.
    /// </summary>
    public abstract class ReportCriteriaService: IReportCriteriaService
    {
        #region Fields

        private readonly IDataAccessClient dataAccessClient;

        #endregion

        #region IReportCriteriaService

        /// <inheritdoc />
        public async Task<bool> IsCriteriaEnabled()
        {
            // A null definition reads as disabled rather than throwing, so callers need no null
            // check.
            var definition = await GetDefinition().ConfigureAwait(false);
            return definition?.IsCriteriaEnabled ?? false;
        }

        /// <inheritdoc />
        public async Task<ReportCriteria> GetCriteria()
        {
            var definition = await GetDefinition().ConfigureAwait(false);
            // Null when the report has no criteria definition; callers such as SetAddedElements
            // treat that as an empty criteria.
            return definition?.Criteria;
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, retrieves the criteria definition.
        /// </summary>
        /// <returns>The criteria definition, or null if the report doesn't have a criteria definition.</returns>
        protected abstract Task<ICriteriaDefinition> GetDefinition();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a criteria service instance.
        /// </summary>
        /// <param name="dataAccessClient">Report's data access client.</param>
        protected ReportCriteriaService(IDataAccessClient dataAccessClient)
        {
            // The client is required by every element operation, so a missing one fails at
            // construction rather than later.
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
        }

        #endregion

        /// <summary>
        /// Adds the specified elements to the <see cref="ReportCriteria">report criteria</see>
        /// and enables them or disables them.
        /// </summary>
        /// <param name="elements">Report element or elements to add.</param>
        /// <param name="enabled">True to enable the element or elements; false to disable.</param>
        /// <param name="enableUnknownElements">True to promote unknown elements to known, false to retain them as unknown.</param>
        /// <returns><see cref="Task" /> representing the operation.</returns>
        public async Task EnableElements(
            IEnumerable<ReportElementIdentity> elements,
            bool enabled,
            bool enableUnknownElements)
        {
            // All three inputs are fetched before the action runs, so the action works on one
            // consistent snapshot of access, instance and criteria.
            var elementAccess = await dataAccessClient.CreateElementAccessAsync().ConfigureAwait(false);
            var instance = await dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            var criteria = await GetCriteria().ConfigureAwait(false);

            ActionResult result = await (new EnableElementsAction(
                    elementAccess,
                    instance,
                    criteria,
                    elements,
                    enabled,
                    enableUnknownElements)
                .ExecuteAsync()).ConfigureAwait(false);

            // Subscribers are notified only on success, so a failed or no-op action leaves
            // listeners untouched.
            if (result == ActionResult.Success)
                await OnCriteriaDefinitionChanged().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the specified elements to the report criteria and removes the specified elements from the report criteria.
        /// </summary>
        /// <param name="addElements"> Elements to add.</param>
        /// <param name="removeElements">Elements to remove.</param>
        /// <returns> <see cref="Task" /> representing the operation.</returns>
        public async Task AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements)
        {
            var instance = await dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            // Falls back to creating a definition; the base CreateDefinition returns null, so in
            // that case the action receives a null definition.
            var definition = await GetDefinition().ConfigureAwait(false)
                ?? await CreateDefinition().ConfigureAwait(false);

            var result = new AddRemoveElementsAction(instance, definition, addElements, removeElements).Execute();

            if (result == ActionResult.Success)
                await OnCriteriaDefinitionChanged().ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the added elements to the given list of Elements.
        /// </summary>
        /// <param name="newElements">Elements that should be added.</param>
        /// <returns><see cref="Task"/> representing the operation.</returns>
        public async Task SetAddedElements(IEnumerable<ReportElementIdentity> newElements)
        {
            var instance = await dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            var criteria = await GetCriteria().ConfigureAwait(false);

            // Disabled and unknown elements are included so that replacing the list also clears
            // them, not just the enabled ones.
            var elementsToRemove = criteria?.GetElementIdentities(
                instance,
                ReportElementFilterOptions.IncludeDisabledOrUnknownElements)
                ?? Array.Empty<ReportElementIdentity>();

            // A set removes duplicates in newElements, so each element is added at most once.
            var elementsToAdd = new HashSet<ReportElementIdentity>(newElements);

            var removeSet = new HashSet<ReportElementIdentity>();
            // Anything already in the criteria is dropped from the add set; re-adding an existing
            // element would be redundant.
            foreach (var element in elementsToRemove)
            {
                elementsToAdd.Remove(element);
                removeSet.Add(element);
            }
            // Elements both present and wanted are kept. Example: current {A,B}, new {B,C} gives
            // add {C}, remove {A}.
            removeSet.ExceptWith(newElements); // see if any things removed need to added

            // Even when both sets are empty this still calls AddRemoveElements, which may create a
            // definition.
            await AddRemoveElements(elementsToAdd, removeSet).ConfigureAwait(false);
        }

        /// <summary>
        /// Enables or disables the criteria.
        /// </summary>
        /// <param name="enabled">True to enable the criteria, false to disable it.</param>
        /// <returns><see cref="Task"/> representing the operation.</returns>
        public async Task SetCriteriaEnabled(bool enabled)
        {
            var criteriaDefinition = await GetDefinition().ConfigureAwait(false)
                ?? await CreateDefinition().ConfigureAwait(false);

            // Reached when no definition exists and the derived class does not override
            // CreateDefinition.
            if (criteriaDefinition == null)
            {
                throw new InvalidOperationException("Can't enable a criteria for a null definition.");
            }

            var enableCriteriaAction = new EnableCriteriaAction(criteriaDefinition, enabled);
            var result = enableCriteriaAction.Execute();
            if (result == ActionResult.Success)
            {
                await OnCriteriaDefinitionChanged().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Occurs when the report criteria definition is changed.
        /// </summary>
        /// <returns><see cref="Task" /> representing the operation.</returns>
        protected virtual Task OnCriteriaDefinitionChanged()
        {
            // Base does nothing; derived classes override to persist or publish the changed
            // definition.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a criteria definition.
        /// </summary>
        /// <returns>A criteria definition, or null if this report criteria service does not support creating a report criteria definition.</returns>
        protected virtual Task<ICriteriaDefinition> CreateDefinition()
        {
            // Default means creation is unsupported; SetCriteriaEnabled then throws, while
            // AddRemoveElements passes null on.
            return Task.FromResult(default(ICriteriaDefinition));
        }
    }
}
