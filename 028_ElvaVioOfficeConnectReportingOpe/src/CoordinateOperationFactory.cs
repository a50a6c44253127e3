/*
 * Builds coordinate operations for a given coordinate action, handing every operation the same
 * five dependencies that the factory received at construction, so only the action varies between
 * created operations.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class CoordinateOperationFactory : ICoordinateOperationFactory
    {
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly ILocationProviderAsync locationProvider;
        private readonly IDocumentManager documentManager;

        /// <summary>
        /// Stores the dependencies without null checks; a null data access client or criteria
        /// factory surfaces only later, when Create constructs the operation and its constructor
        /// throws.
        /// </summary>
        public CoordinateOperationFactory(IDataAccessClient dataAccessClient,
                                          ICriteriaAccessFactory criteriaAccessFactory,
                                          ISpreadsheetApplicationClientAsync applicationClient,
                                          ILocationProviderAsync locationProvider,
                                          IDocumentManager documentManager)
        {
            this.dataAccessClient = dataAccessClient;
            this.criteriaAccessFactory = criteriaAccessFactory;
            this.applicationClient = applicationClient;
            this.locationProvider = locationProvider;
            this.documentManager = documentManager;
        }

        public ICoordinateOperation Create(CoordinateAction coordinateAction)
        {
            // Each call returns a fresh operation, which builds its own selection helper from the
            // application client, location provider and document manager.
            return new CoordinateOperation(coordinateAction, this.dataAccessClient, this.criteriaAccessFactory, this.applicationClient, this.locationProvider, this.documentManager);
        }
    }
}
