using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// A base service class for all of our report criteria services.
    /// </summary>
    public abstract class ReportCriteriaService : IReportCriteriaService
    {
        private readonly DataSession session;

        /// <summary>
        /// Returns the definition of the service.
        /// </summary>
        protected abstract ICriteriaDefinition Definition { get; }

        /// <inheritdoc />
        public bool IsCriteriaEnabled => this.Definition?.IsCriteriaEnabled ?? false;

        /// <inheritdoc />
        public ReportCriteria Criteria => this.Definition?.Criteria;

        /// <summary>
        /// Constructs the report criteria services.
        /// </summary>
        /// <param name="session">The current data session.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="session"/> is null.</exception>
        protected ReportCriteriaService(DataSession session)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <inheritdoc />
        public void EnableElements(IEnumerable<ReportElementIdentity> elements, bool enabled, bool enableUnknownElements)
        {
            // Only a successful action raises the change callback, so failed or no-op actions
            // leave derived services unnotified.
            var action = new EnableElementsAction(new ReportElementResultProvider(this.session).ReportElementAccess, this.session.DataInstance, this.Criteria, elements, enabled, enableUnknownElements);
            var result = action.Execute();
            if (result == ActionResult.Success)
            {
                this.OnCriteriaDefinitionChanged();
            }
        }

        /// <inheritdoc />
        public void AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements)
        {
            // Unlike EnableElements, this falls back to CreateDefinition when no definition
            // exists; with the default CreateDefinition the action receives null.
            var action = new AddRemoveElementsAction(this.session.DataInstance, this.Definition ?? this.CreateDefinition(), addElements, removeElements);
            var result = action.Execute();
            if (result == ActionResult.Success)
            {
                this.OnCriteriaDefinitionChanged();
            }
        }

        /// <inheritdoc />
        public void SetCriteriaEnabled(bool enabled)
        {
            // The default CreateDefinition returns null, so without an override a missing
            // definition always ends in this exception.
            var definition = this.Definition ?? this.CreateDefinition() ?? throw new InvalidOperationException("Can't enable a criteria for a null definition.");
             
            var action = new EnableCriteriaAction(definition, enabled);
            ActionResult result = action.Execute();
            if (result == ActionResult.Success)
            {
                this.OnCriteriaDefinitionChanged();
            }
        }

        /// <summary>
        /// Called when the definition of the criteria underlying this service has changed.
        /// </summary>
        protected virtual void OnCriteriaDefinitionChanged()
        {
        }

        /// <summary>
        /// Creates a criteria definition for the service.
        /// </summary>
        /// <returns>Returns a new criteria definition.</returns>
        protected virtual ICriteriaDefinition CreateDefinition() => null;
    }
}
