using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Factory used to create instances of <see cref="IUpdateLocationsService"/>.
    /// </summary>
    public class UpdateLocationsServiceFactory : IUpdateLocationsServiceFactory
    {
        /// <summary>
        /// Shared by every service this factory creates. Each service gets its own document.
        /// </summary>
        private readonly ILocationManagerAsync locationManager;
        private readonly IDocumentEventInvoker documentEventInvoker;

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>        
        /// <param name="locationManager">Locations manager</param>        
        /// <param name="documentEventInvoker">Document event invoker</param>        
        /// <exception cref="ArgumentNullException">locationManager or documentEventInvoker is null</exception>
        public UpdateLocationsServiceFactory(ILocationManagerAsync locationManager, IDocumentEventInvoker documentEventInvoker)
        {
            this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
            this.documentEventInvoker = Throw.IfNull(documentEventInvoker, nameof(documentEventInvoker));
        }

        /// <summary>
        /// Create an instance of an <see cref="IUpdateLocationsService"/>.
        /// </summary>
        /// <param name="document">A reporting document</param>
        /// <returns>An instance of an <see cref="IUpdateLocationsService"/>.</returns>
        public IUpdateLocationsService CreateService(Document document)
        {
            // By default, services announce changed sheets.
            return CreateService(document, false);
        }

        /// <summary>
        /// Create an instance of an <see cref="IUpdateLocationsService"/>.
        /// </summary>
        /// <param name="document">A reporting document</param>
        /// <param name="suppressDocumentEvents">suppress document events</param>
        /// <returns>An instance of an <see cref="IUpdateLocationsService"/>.</returns>
        public IUpdateLocationsService CreateService(Document document, bool suppressDocumentEvents)
        {
            // The document is checked here as well as in the service constructor, so a null fails
            // before the service is built.
            Throw.IfNull(document, nameof(document));

            return new UpdateLocationsService(locationManager, documentEventInvoker, document, suppressDocumentEvents);
        }
    }
}
