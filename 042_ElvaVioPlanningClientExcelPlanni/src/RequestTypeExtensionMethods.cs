using System;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Extension methods for RequestType enumeration
    /// </summary>
    public static class RequestTypeExtensionMethods
    {
        private const string StructureRequestString = "S";
        private const string DataRequestString = "D";
        private const string ARequestString = "A";
        private const string ViewState = "P+VS";

        /// <summary>
        /// Gets the matching XML string for the RequestType enumeration param
        /// </summary>
        /// <param name="requestType">An Enumerated RequestType</param>
        /// <returns>The matching string from the given enum value</returns>
        public static string ToXmlString(this RequestType requestType)
        {
            switch (requestType)
            {
                case RequestType.SheetApi:
                    return ARequestString;
                case RequestType.SheetGridData:
                    return DataRequestString;
                case RequestType.ViewState:
                    return ViewState;
                case RequestType.SheetGridStructure:
                    return StructureRequestString;
                default:
                    return StructureRequestString;
            }
        }

        /// <summary>
        /// Gets a string value and returns the matching enumerated value
        /// </summary>
        /// <param name="value">The value to parse</param>
        /// <returns>The matching enumerated value</returns>
        public static RequestType RequestTypeFromXmlString(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            switch (value)
            {
                case RequestTypeExtensionMethods.StructureRequestString:
                    return RequestType.SheetGridStructure;
                case RequestTypeExtensionMethods.DataRequestString:
                    return RequestType.SheetGridData;
                case RequestTypeExtensionMethods.ARequestString:
                    return RequestType.SheetApi;
                case RequestTypeExtensionMethods.ViewState:
                    return RequestType.ViewState;
                default:
                    return RequestType.Default;
            }
        }
    }
}
