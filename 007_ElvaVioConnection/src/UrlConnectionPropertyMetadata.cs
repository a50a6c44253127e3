using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Connection;

/// <summary>
/// Metadata of a connection property that holds an absolute HTTP or HTTPS URL. Unless validation
/// is bypassed, the URL must lie in one of <see cref="AcceptableDomains"/> (when any are given),
/// match <see cref="ValidationRegex"/> (when set) and, with <see cref="PerformStandardUrlTest"/>,
/// answer a request with a success code or one of <see cref="AcceptableVerificationStatusCodes"/>.
/// </summary>
public class UrlConnectionPropertyMetadata : StringConnectionPropertyMetaData, IRegexValidatable
{
    private static readonly HttpClient httpClient = new HttpClient();

    /// <summary>
    /// Matches the path of a URL made only of the scheme and the host (and port), e.g.
    /// "https://host.example.com/".
    /// </summary>
    public static Regex ProtocolAndHostOnlyUrlRegex { get; } = new Regex( @"^/?$" );

    public UrlConnectionPropertyMetadata( string propertyKey, string displayLabel, string description )
        : base( propertyKey, displayLabel, description )
    {
    }

    public UrlConnectionPropertyMetadata( string propertyKey, string displayLabel, string description, bool byPassValidation )
        : base( propertyKey, displayLabel, description, byPassValidation )
    {
    }

    public UrlConnectionPropertyMetadata( string propertyKey, string displayLabel, string description, bool byPassValidation,
                                          bool performStandardUrlTest )
        : base( propertyKey, displayLabel, description, byPassValidation )
    {
        PerformStandardUrlTest = performStandardUrlTest;
    }

    /// <summary>
    /// Whether the check sends a request to the URL and expects an answer.
    /// </summary>
    public bool PerformStandardUrlTest { get; set; }

    /// <summary>
    /// Status codes besides the success codes that count as a valid answer of the URL test.
    /// </summary>
    public IEnumerable<HttpStatusCode>? AcceptableVerificationStatusCodes { get; set; }

    /// <summary>
    /// Domains the URL's host must equal or lie under; none means any host.
    /// </summary>
    public IEnumerable<string>? AcceptableDomains { get; set; }

    public Regex? ValidationRegex { get; set; }

    public string? RegexValidationFailureMessage { get; set; }

    /// <summary>
    /// The regular expression is matched against the path of the URL; the host is checked against
    /// <see cref="AcceptableDomains"/>. A value that is no absolute URL is matched as it is.
    /// </summary>
    public string? ValidationText => Uri.TryCreate( Value, UriKind.Absolute, out Uri? uri ) ? uri.AbsolutePath : Value;

    public override async Task CheckForErrors()
    {
        await base.CheckForErrors().ConfigureAwait( false );

        if( ByPassValidation || IsValueNullOrEmpty() )
        {
            return;
        }

        if( !Uri.TryCreate( Value, UriKind.Absolute, out Uri? uri ) ||
            ( uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps ) )
        {
            AddError( Strings.InvalidUrl );
            return;
        }

        if( !AcceptableDomains.IsNullOrEmpty() &&
            !AcceptableDomains.Any( d => uri.Host.EndsWith( "." + d, StringComparison.OrdinalIgnoreCase ) ||
                                         uri.Host.Equals( d, StringComparison.OrdinalIgnoreCase ) ) )
        {
            AddError( Strings.UrlDomainNotAcceptable );
            return;
        }

        if( PerformStandardUrlTest && !await IsUrlReachable( uri ).ConfigureAwait( false ) )
        {
            AddError( Strings.UrlVerificationFailed );
        }
    }

    private async Task<bool> IsUrlReachable( Uri uri )
    {
        try
        {
            using( HttpResponseMessage response = await httpClient.GetAsync( uri ).ConfigureAwait( false ) )
            {
                return response.IsSuccessStatusCode ||
                       AcceptableVerificationStatusCodes?.Contains( response.StatusCode ) == true;
            }
        }
        catch( Exception ex ) when( ex is HttpRequestException || ex is TaskCanceledException )
        {
            return false;
        }
    }
}
