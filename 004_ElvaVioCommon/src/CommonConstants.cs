/*
 * Holds two integer constants, 3 and 2, named as adapter ids.
 */
namespace ElvaVio.Common
{
    public static class CommonConstants
    {
        public const int FinancialAdapterId = 3;

        public const int PlanningAdapterId = 2;
    }
}
