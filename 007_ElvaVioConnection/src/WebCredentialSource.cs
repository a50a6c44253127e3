using System;

namespace ElvaVio.Connection
{
    public class WebCredentialSource : ICredentialSource
    {
        /// <summary>
        /// Gets the Url of the page that was loaded.
        /// </summary>
        public Uri PageUrl { get; }

        /// <summary>
        /// Gets the body of the homepage.
        /// </summary>
        public string PageBody { get; }

        /// <summary>
        /// Gets whether we're using a WebClient to retrieve the session info
        /// </summary>
        public bool IsWebClient { get; }

        /// <summary>
        /// Creates a new instance of <see cref="WebCredentialSource"/>.
        /// </summary>
        /// <param name="pageUrl">The Url of the page that was loaded.</param>
        /// <param name="pageBody">The home page body that was loaded.</param>
        /// <param name="isWebClient">Whether we're using a WebClient to retrieve the session info.</param>
        public WebCredentialSource(Uri pageUrl, string pageBody, bool isWebClient)
        {
            // Only the URL is required. The page body may be null or empty and is stored
            // unchecked.
            if (pageUrl == null)
            {
                throw new ArgumentNullException("pageUrl");
            }

            this.PageUrl = pageUrl;
            this.PageBody = pageBody;
            // The two-argument constructor passes false here.
            this.IsWebClient = isWebClient;
        }
        
        /// <summary>
        /// Creates a new instance of <see cref="WebCredentialSource"/>.
        /// </summary>
        /// <param name="pageUrl">The Url of the page that was loaded.</param>
        /// <param name="pageBody">The home page body that was loaded.</param>
        public WebCredentialSource(Uri pageUrl, string pageBody) :
            this(pageUrl, pageBody, isWebClient: false)
        {
        }
    }
}
