/*
 * Enumerates message outcomes; Other and Custom share value zero.
 */
namespace ElvaVio.Common
{
    public enum MessageResult
    {
        Custom = 0,
        Ok = 1,
        Cancel = 2,
        Close = 3,
        Yes = 6,
        No = 7,
        Other = Custom
    }
}
