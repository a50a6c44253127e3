/*
 * Turns a currency from a planning response into a planning element. Its display text joins the
 * code and the description, so code "EUR" with description "Euro" gives "EUR - Euro".
 */
using System;

using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class CurrencyElement : PlanningElement
    {
        internal CurrencyElement(Currency responseCurrency, PlanningElementType currencyElementType)
            : base(
                GeneralUtility.CheckNotNull(responseCurrency, "responseCurrency").Id,
                currencyElementType,
                GetCurrencyDisplayString(responseCurrency.Code, responseCurrency.Description),
                responseCurrency.Description)
        {
            // These checks run after the base constructor has already used the code and
            // description. A null currency is caught earlier, by the check inside the base call.
            if (string.IsNullOrEmpty(responseCurrency.Code))
            {
                throw new ArgumentException("Value's code can't be null or empty.", "responseCurrency");
            }

            if (string.IsNullOrEmpty(responseCurrency.Description))
            {
                throw new ArgumentException("Value's description can't be null or empty.", "responseCurrency");
            }

            CurrencyCode = responseCurrency.Code;
        }

        public string CurrencyCode { get; }

        /// <summary>
        /// Label 0 gives the description and label 1 gives the currency code. Any other id falls
        /// through to the base element's labels.
        /// </summary>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case 0:
                    return Description;
                case 1:
                    return CurrencyCode;
                default:
                    return base.GetLabelValue(labelId);
            }
        }

        private static string GetCurrencyDisplayString(string code, string description)
        {
            return code + " - " + description;
        }
    }
}
