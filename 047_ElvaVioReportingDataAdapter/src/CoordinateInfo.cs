namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    ///     Contains additional information about a coordinate, such as whether it's read-only and, if so, why. This class is a
    ///     simple container to hold this data.
    /// </summary>
    public class CoordinateInfo
    {
        /// <summary>
        /// The default is an editable coordinate with no read-only reason.
        /// </summary>
        public CoordinateInfo() : this(false, null)
        {
        }

        public CoordinateInfo(bool isReadOnly, string readOnlyReason)
        {
            IsReadOnly = isReadOnly;
            ReadOnlyReason = readOnlyReason;
        }

        public bool IsReadOnly { get; }
        /// <summary>
        /// Only meaningful when IsReadOnly is true. It may be null either way.
        /// </summary>
        public string ReadOnlyReason { get; }
    }
}
