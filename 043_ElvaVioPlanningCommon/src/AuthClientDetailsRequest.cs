/*
 * Configures a Norlelix web request for OAuth client details by supplying its API path and name;
 * sending and parsing are left to the base class and the supplied provider.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.Planning.Common
{
    public class AuthClientDetailsRequest : NorlelixWebRequest<AuthClientApiData>
    {
        protected override string ApiName
        {
            get { return "clientDetails"; }
        }

        protected override string ApiPath
        {
            get { return "oAuthClient/"; }
        }


        public AuthClientDetailsRequest(Uri baseApiUrl, INorlelixApiDataProvider<AuthClientApiData> provider)
            : base(baseApiUrl, provider) { }
    }
}
