/*
 * Carries the input for a replace action: the identities being replaced, their replacements, the
 * provider of report element results, and the data instance. The constructor rejects null for all
 * four. Only DataInstance can be reassigned later, through its public setter, and that setter has
 * no null check.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public sealed class ReplaceActionInput
    {
        public IEnumerable<EntityIdentity> ExistingIdentities { get; private set; }
        public IEnumerable<EntityIdentity> NewIdentities { get; private set; }
        public IReportElementResultProvider ReportElementResultProvider { get; private set; }

        public DataInstance DataInstance { get; set; }

        public ReplaceActionInput(IEnumerable<EntityIdentity> existingIdentities,
            IEnumerable<EntityIdentity> newIdentities, IReportElementResultProvider reportElementResultProvider,
            DataInstance dataInstance)
        {
            ExistingIdentities = existingIdentities ?? throw new ArgumentNullException(nameof(existingIdentities));
            NewIdentities = newIdentities ?? throw new ArgumentNullException(nameof(newIdentities));
            ReportElementResultProvider = reportElementResultProvider ??
                                          throw new ArgumentNullException(nameof(reportElementResultProvider));
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
        }
    }
}
