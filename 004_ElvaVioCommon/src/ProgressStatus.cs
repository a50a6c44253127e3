namespace ElvaVio.Common
{
    /// <summary>
    /// A progress report: a message and how far, in percent, the work has come.
    /// </summary>
    public class ProgressStatus
    {
        public ProgressStatus(string message)
            : this(message, 0)
        {
        }

        public ProgressStatus(string message, int progressPercentage)
        {
            this.Message = message;
            this.ProgressPercentage = progressPercentage;
        }

        /// <summary>
        /// The text describing the current step.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The percentage complete, 0 to 100.
        /// </summary>
        public int ProgressPercentage { get; set; }
    }
}
