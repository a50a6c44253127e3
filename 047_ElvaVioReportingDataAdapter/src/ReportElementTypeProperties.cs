namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Specifies all attributes of a report element type (dimension, attribute).
    /// </summary>
    /// <remarks>
    /// When creating objects of the class use object initializers as the
    /// number of constructor parameters will grow as features are added.
    /// </remarks>
    public class ReportElementTypeProperties
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeProperties"/> class.
        /// </summary>
        public ReportElementTypeProperties()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this new element type is restricted (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        /// <remarks>
        /// Restricted element types must be used with <see cref="ReportToken.SetElement"/> or
        /// <see cref="ReportToken.SetExpansion"/>.
        /// </remarks>
        public bool IsRestricted { get; init; }

        /// <summary>
        /// Gets a value indicating whether this new element type prevents (<c>true</c>) or allows (<c>false</c>)
        /// set operations containing multiple elements belonging to the type.
        /// </summary>
        public bool PreventMultiplePerCoordinate { get; init; }

        /// <summary>
        /// Gets a value indicating whether this new element type can only be used as a filter (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        public bool IsFilterOnly { get; init; }

        /// <summary>
        /// Gets the known element type.
        /// </summary>
        public KnownElementType KnownElementType { get; init; }

        /// <summary>
        /// Gets a value indicating whether number of instances of this element type is restricted to one
        /// (<c>true</c>) or not (<c>false</c>) when used with <see cref="ReportToken.SetValue(ReportToken{double}, ReportTokenFilter, System.Collections.Generic.IEnumerable{ReportElementIdentity}, IReportValueAdjustment)"/>
        /// or <see cref="ReportToken.SetValue(ReportToken{string}, ReportTokenFilter, System.Collections.Generic.IEnumerable{ReportElementIdentity})"/>.
        /// </summary>
        public bool RestrictMultipleOnSetValues { get; init; }
    }
}
