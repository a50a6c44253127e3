/*
 * Adds browser login settings to a login provider and checks whether a URI's host belongs to the
 * domains a subclass lists in ExpectedDomains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    public abstract class WebLoginProvider : LoginProvider
    {
        protected virtual IEnumerable<string>? ExpectedDomains { get; }

        public string? LoginPageNavigationErrorMessage { get; protected set; }

        public Uri? LoginUrl { get; protected set; }

        public string? CustomProtocolScheme { get; protected set; }

        public bool RedirectsToCustomProtocol { get; protected set; }

        public abstract int SuggestedBrowserHeight { get; }

        public abstract int SuggestedBrowserWidth { get; }

        public abstract int MinimumWindowHeight { get; }

        public abstract int MinimumWindowWidth { get; }

        public abstract WebLoginMode WebLoginMode { get; }

        public bool IsExpectedDomain( Uri uri )
        {
            // Null is rejected here because the static check reads uri.Host.
            if( uri == null )
                throw new ArgumentNullException( nameof( uri ) );

            return IsExpectedDomain( uri, ExpectedDomains );
        }

        protected static bool IsExpectedDomain( Uri uri, IEnumerable<string>? expectedDomains )
        {
            // With no domain list, every host is accepted.
            if( expectedDomains.IsNullOrEmpty() )
                return true;

            // A host matches a domain exactly or as a subdomain, ignoring case: with example.com,
            // login.example.com and EXAMPLE.COM pass, while badexample.com fails because the
            // leading dot is required.
            return expectedDomains.Any(
                                       d => uri.Host.EndsWith( "." + d, StringComparison.OrdinalIgnoreCase ) ||
                                            uri.Host.Equals( d, StringComparison.OrdinalIgnoreCase ) );
        }
    }
}
