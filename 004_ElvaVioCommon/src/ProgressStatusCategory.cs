/*
 * Enumerates progress status categories; None (zero) is the default value.
 */
namespace ElvaVio.Common
{
    public enum ProgressStatusCategory
    {
        None = 0,
        InProgress = 1,
        Completed = 2,
        Normal = 3,
        Determinate = 4
    }
}
