/*
 * Builds the product's data folder paths from the company and product short names and picks a
 * display name per build variant. Each folder getter combines a special folder with these names,
 * creates the directory when it is missing and returns the path, so merely reading one of these
 * properties can touch the file system.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.IO;

    public static class ProductInfo
    {
        /// <summary>
        /// Caches the first computed name; later calls return it whatever variant they pass.
        /// </summary>
        static string productName;

        public static string ProductNameShort { get; } = CommonStrings.ProductNameShort;
        public static string CompanyNameShort { get; } = CommonStrings.CompanyNameShort;

        public static string LocalApplicationDataFolder
        {
            get
            {
                var localApplicationData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    CompanyNameShort,
                    ProductNameShort);

                if (!Directory.Exists(localApplicationData))
                {
                    Directory.CreateDirectory(localApplicationData);
                }

                return localApplicationData;
            }
        }

        public static string ApplicationDataFolder
        {
            get
            {
                var applicationData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CompanyNameShort,
                    ProductNameShort);

                if (!Directory.Exists(applicationData))
                {
                    Directory.CreateDirectory(applicationData);
                }

                return applicationData;
            }
        }

        /// <summary>
        /// Stops at the company level, so products under one company share it;
        /// ConnectionsProviderFactory keeps connections.config here.
        /// </summary>
        public static string SharedDataFolder
        {
            get
            {
                var location = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CompanyNameShort);

                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                }

                return location;
            }
        }

        public static string GetProductName(BuildVariant buildVariant)
        {
            if (string.IsNullOrEmpty(productName))
            {
                // Beta and Preview get their own names; Production and None both fall back to
                // ProductName.
                productName = buildVariant == BuildVariant.Beta
                    ? CommonStrings.ProductNameBeta
                    : buildVariant == BuildVariant.Preview
                     ? CommonStrings.ProductNamePreview
                    : CommonStrings.ProductName;
            }

            return productName;
        }
    }
}
