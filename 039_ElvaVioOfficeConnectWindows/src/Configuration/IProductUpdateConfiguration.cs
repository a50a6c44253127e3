/*
 * One source of the update URL. The provider treats null as "this source has none".
 */
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using System;

    public interface IProductUpdateConfiguration
    {
        Uri ProductUpdateUrl
        {
            get;
        }
    }
}
