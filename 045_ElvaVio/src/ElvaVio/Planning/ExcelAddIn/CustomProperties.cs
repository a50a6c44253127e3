/*
 * Replaces a worksheet custom property by deleting its key and then adding the new value, and adds
 * properties through the sheet's CustomProperties collection, releasing that COM object after each
 * add.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using COM;

    using Microsoft.Office.Interop.Excel;

    using ExcelApplication = Microsoft.Office.Interop.Excel._Application;

    public static partial class CustomProperties
    {
        public static bool bExcelCustProp_Replace(Worksheet wkSheet, string custPropKey, string custPropVal)
        {
            // A failed delete stops the replace before any add, so the sheet never holds two
            // entries under the key.
            if (!CustomProperties.ExcelCustProp_DeleteByKey(wkSheet, custPropKey))
            {
                return false;
            }

            // A null or empty value leaves the key deleted and adds nothing, so replacing with an
            // empty value removes the property.
            if (!string.IsNullOrEmpty(custPropVal) && !CustomProperties.ExcelCustProp_Add(wkSheet, custPropKey, custPropVal))
            {
                return false;
            }

            return true;
        }
        public static bool ExcelCustProp_Add(Worksheet wkSheet, string key, string custPropVal)
        {
            if (wkSheet != null)
            {
                Microsoft.Office.Interop.Excel.CustomProperties custProps = wkSheet.CustomProperties;
                custProps.Add(key, custPropVal);
                COM.COMUtils.ifComRelease(custProps);
            }

            // Returns true also when wkSheet is null and nothing was added.
            return true;
        }
    }
}
