namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Result returned for a rule validation
    /// </summary>
    public class RuleResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the input is valid according to the rule.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the error message for this rule when it is invalid.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a result for input that is valid according to the rule.
        /// </summary>
        public static RuleResult Valid { get; } = new RuleResult { IsValid = true };
    }
}
