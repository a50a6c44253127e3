using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Information on process counts.
    /// </summary>
    public readonly struct ApplicationProcessInfo : System.IEquatable<ApplicationProcessInfo>
    {
        /// <summary>
        /// Gets the number of excel processes running.
        /// </summary>
        public int ReportingExcelProcessCount { get; }

        /// <summary>
        /// Gets the number of word processes running.
        /// </summary>
        public int ReportingWordProcessCount { get; }

        /// <summary>
        /// Gets the number of powerpoint processes running.
        /// </summary>
        public int ReportingPowerPointProcessCount { get; }

        /// <summary>
        /// Gets the number of current processes running.
        /// </summary>
        public int CurrentProcessCount { get; }

        /// <summary>
        /// Gets whether there are zero processes running.
        /// </summary>
        public bool ZeroProcessesRunning => (ReportingExcelProcessCount + ReportingPowerPointProcessCount + ReportingWordProcessCount + CurrentProcessCount) <= 0;

        /// <summary>
        /// a zeroProcessInfo object.
        /// </summary>
        public static readonly ApplicationProcessInfo Zero = new ApplicationProcessInfo(0, 0, 0, 0);

        /// <summary>
        /// Constructor.
        /// </summary>
        public ApplicationProcessInfo(int reportingExcelProcessCount, int reportingWordProcessCount, int reportingPowerPointProcessCount, int currentProcessCount)
        {
            // Counts are stored as given, without range checks, so default(ApplicationProcessInfo)
            // equals Zero.
            ReportingExcelProcessCount = reportingExcelProcessCount;
            ReportingWordProcessCount = reportingWordProcessCount;
            ReportingPowerPointProcessCount = reportingPowerPointProcessCount;
            CurrentProcessCount = currentProcessCount;
        }

        /// <summary>
        /// Whether this equals the other process info.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or an object of another type is never equal; a boxed value is unpacked and
            // compared field by field.
            if (obj is ApplicationProcessInfo other)
                return Equals(other);
            else
                return false;
        }

        /// <summary>
        /// Create hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes exactly the four counts that Equals compares, so equal values always hash
            // alike; add or drop a field in both places together.
            return GeneralUtility.CombineHashCodes(ReportingExcelProcessCount, ReportingPowerPointProcessCount, ReportingWordProcessCount, CurrentProcessCount);
        }

        /// <summary>
        /// Whether this equals the other process info.
        /// </summary>
        public bool Equals(ApplicationProcessInfo other)
        {
            // All four counts must match, e.g. (1,0,0,2) and (1,0,0,3) differ.
            return ReportingExcelProcessCount == other.ReportingExcelProcessCount && ReportingPowerPointProcessCount == other.ReportingPowerPointProcessCount && ReportingWordProcessCount == other.ReportingWordProcessCount && CurrentProcessCount == other.CurrentProcessCount;
        }

        public static bool operator ==(ApplicationProcessInfo processInfo1, ApplicationProcessInfo processInfo2)
        {
            // Binds to the typed Equals, so comparing with == does not box either operand.
            return processInfo1.Equals(processInfo2);
        }

        public static bool operator !=(ApplicationProcessInfo processInfo1, ApplicationProcessInfo processInfo2)
        {
            return !processInfo1.Equals(processInfo2);
        }
    }
}
