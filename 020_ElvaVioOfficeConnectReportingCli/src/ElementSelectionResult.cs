/*
 * Records whether an element selection was accepted and, when built with the three-argument
 * constructor, which elements were added and which were removed.
 */
using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ElementSelectionResult
    {
        public bool Accepted { get; }

        public IEnumerable<ReportElementIdentity> AddedElements { get; }
        public IEnumerable<ReportElementIdentity> RemovedElements { get; }
        
        /// <summary>
        /// This form leaves AddedElements and RemovedElements null, so check Accepted or test for
        /// null before enumerating them.
        /// </summary>
        public ElementSelectionResult(bool accepted)
        {
            Accepted = accepted;
        }

        public ElementSelectionResult(bool accepted, IEnumerable<ReportElementIdentity> addedElements, IEnumerable<ReportElementIdentity> removedElements) :
            this(accepted)
        {
            AddedElements = addedElements;
            RemovedElements = removedElements;
        }
    }
}
