/*
 * Build variants; ProductInfo.GetProductName gives Beta and Preview their own names.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum BuildVariant
    {
        None,
        Beta,
        Preview,
        Production
    }
}
