/*
 * Holds a validity flag and error message; Valid is one shared instance with IsValid true.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class RuleResult
    {
        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public static RuleResult Valid {  get; } = new RuleResult() { IsValid = true }; 
    }
}
