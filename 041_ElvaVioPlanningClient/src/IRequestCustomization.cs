using System;

namespace ElvaVio.Planning.Client
{
    using System.Collections.Specialized;

    /// <summary>
    /// Represents a customization of the requests sent to the service.
    /// </summary>
    public interface IRequestCustomization
    {
        /// <summary>
        /// Gets a NameValueCollection of Custom Header values containing name-value pairs where Name 
        /// is a string key indexing a collection of associated string values or null to add values 
        /// with no keys.
        /// </summary>
        NameValueCollection CustomHeaders { get; }

        /// <summary>
        /// Gets a value which will be used to set Bearer Authentication.
        /// </summary>
        bool EnableBearerAuthentication { get; }

        /// <summary>
        /// Gets the URI with the Override Path
        /// </summary>
        /// <typeparam name="TResponse">An XmlResponse or JsonResponse used to do an XmlRequest or JsonRequest.</typeparam>
        /// <param name="request">A Request containing a Response type that is an XmlResponse or JsonResponse, as well as any settings configured for making the request.</param>
        /// <param name="requestUri">URI for the request.</param>
        /// <returns>URI override Path.</returns>
        string GetUriOverridePath<TResponse>(Request<TResponse> request, Uri requestUri) where TResponse : Response;

        /// <summary>
        /// Gets the URI with the Override Query.
        /// </summary>
        /// <typeparam name="TResponse">An XmlResponse or JsonResponse used to do an XmlRequest or JsonRequest.</typeparam>
        /// <param name="request">A Request containing a Response type that is an XmlResponse or JsonResponse, as well as any settings configured for making the request.</param>
        /// <param name="instanceId">The instance ID.</param>
        /// <returns>URI override Query.</returns>
        string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response;
    }
}
