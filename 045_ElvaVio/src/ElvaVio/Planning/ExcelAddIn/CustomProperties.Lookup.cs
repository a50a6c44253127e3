namespace ElvaVio.Planning.ExcelAddIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using COM;

    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Reads and deletes the custom properties of a worksheet by key.
    /// </summary>
    public static partial class CustomProperties
    {
        /// <summary>
        /// Returns the value of the first property with the key, or null when the sheet is null or
        /// has no such property.
        /// </summary>
        public static string ExcelCustProp_Get(Worksheet wkSheet, string key)
        {
            if (wkSheet == null)
            {
                return null;
            }

            Microsoft.Office.Interop.Excel.CustomProperties custProps = wkSheet.CustomProperties;
            try
            {
                CustomProperty property = FindByKey(custProps, key).FirstOrDefault();
                return property == null ? null : Convert.ToString(property.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            finally
            {
                COMUtils.ifComRelease(custProps);
            }
        }

        /// <summary>
        /// Deletes every property with the key. Returns true even when the sheet is null or holds
        /// no such property.
        /// </summary>
        public static bool ExcelCustProp_DeleteByKey(Worksheet wkSheet, string key)
        {
            if (wkSheet == null)
            {
                return true;
            }

            Microsoft.Office.Interop.Excel.CustomProperties custProps = wkSheet.CustomProperties;
            try
            {
                foreach (CustomProperty property in FindByKey(custProps, key).ToList())
                {
                    property.Delete();
                }
            }
            finally
            {
                COMUtils.ifComRelease(custProps);
            }

            return true;
        }

        private static IEnumerable<CustomProperty> FindByKey(Microsoft.Office.Interop.Excel.CustomProperties custProps, string key)
        {
            return custProps.Cast<CustomProperty>().Where(p => string.Equals(p.Name, key, StringComparison.Ordinal));
        }
    }
}
