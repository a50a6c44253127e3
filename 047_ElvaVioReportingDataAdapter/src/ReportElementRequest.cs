using ElvaVio.Common;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Encapsulates a request for report elements.
    /// </summary>
    public class ReportElementRequest
    {
        /// <summary>
        /// The hash set drops duplicate identities, so requesting an element twice sends it only
        /// once; enumeration order is not guaranteed.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> elements = new HashSet<ReportElementIdentity>();

        /// <summary>
        /// Gets the collection of element identities in the request.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Elements
        {
            get
            {
                return this.elements;
            }
        }

        /// <summary>
        /// Adds an element to the request.
        /// </summary>
        /// <param name="elementIdentity">Element identity.</param>
        /// <returns><see langword="true"/> if the element was not already in the request.</returns>
        public bool AddElement(ReportElementIdentity elementIdentity)
        {
            // Null is not rejected here; a HashSet accepts one null entry.
            return this.elements.Add(elementIdentity);
        }
    }
}
