/*
 * Declares the exportActiveCurrencies call as an XmlRequest typed to CurrencyResponse.
 */
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("call")]
    public class CurrencyRequest : XmlRequest<CurrencyResponse>
    {
        /// <summary>
        /// Internal, so other classes in the assembly can refer to the same call name.
        /// </summary>
        internal const string ApiName = "exportActiveCurrencies";
        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }
    }
}
