/*
 * The numbers are set explicitly, so Normal is 0 and is the default value.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    public enum ProductUpdatePriority
    {
        Normal = 0,
        Low = 1,
        High = 2
    }
}
