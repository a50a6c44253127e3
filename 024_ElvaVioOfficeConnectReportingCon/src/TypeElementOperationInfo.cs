using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Models an operation for "Time:CalendarType - Is Unset" criteria.
    /// </summary>
    internal class TypeElementOperationInfo : CriteriaOperationInfo
    {
        /// <summary>
        /// Gets the element types that need to have their calendar fixed.
        /// </summary>
        public IEnumerable<ReportElementType> ElementTypes { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeElementOperationInfo"/> class.
        /// </summary>
        /// <param name="isOperationRequired">Marks if operation is required.</param>
        /// <param name="elementTypes">The element types that need to have their calendar fixed.</param>
        public TypeElementOperationInfo(bool isOperationRequired, IEnumerable<ReportElementType> elementTypes) : base(isOperationRequired, isOperationRequired)
        {
            // Null is rejected. Callers with no types use the other constructor, which passes an
            // empty sequence. The sequence is kept as given, not copied. The base receives
            // isOperationRequired for both of its arguments.
            ElementTypes = elementTypes ?? throw new ArgumentNullException(nameof(elementTypes));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeElementOperationInfo"/> class.
        /// </summary>
        /// <param name="isOperationRequired">Marks if operation is required.</param>
        public TypeElementOperationInfo(bool isOperationRequired)
             : this(isOperationRequired, Enumerable.Empty<ReportElementType>())
        {
        }
    }
}
