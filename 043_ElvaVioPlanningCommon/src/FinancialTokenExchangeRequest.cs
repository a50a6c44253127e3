using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Exchanges a login token for financial-reporting details, parsed as NorlelixTokenApiData by
    /// the supplied provider.
    /// </summary>
    public class FinancialTokenExchangeRequest : NorlelixWebRequest<NorlelixTokenApiData>
    {
        protected override string ApiPath
        {
            get { return "financialReporting/"; }
        }

        protected override string ApiName { get; } = "prismAocUrl";

        public FinancialTokenExchangeRequest(Uri baseApiUrl, INorlelixApiDataProvider<NorlelixTokenApiData> provider)
            : base(baseApiUrl, provider) { }
    }
}
