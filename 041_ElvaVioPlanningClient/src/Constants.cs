/*
 * Shared caller names and the "-1" id, exposed as InvalidId while DefaultId stays internal.
 */
namespace ElvaVio.Planning.Client
{
    public static class Constants
    {
        internal const string DefaultId = "-1";

        public const string OfficeConnectCallerName = "OfficeConnect";

        public const string PlanningCallerName = "EIP";

        public static string InvalidId => DefaultId;
    }
}
