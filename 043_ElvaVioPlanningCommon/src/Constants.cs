/*
 * Holds shared constant names for the planning and financials token credentials.
 */
namespace ElvaVio.Planning.Common
{
    public static class Constants
    {
        public const string PlanningTokenCredentialName = "planningTokenCredential";
        public const string FinancialsTokenCredentialName = "financialsTokenCredential";
    }
}
