/*
 * Sends one API call over HTTP and turns the reply into a typed response, plus small XML types for
 * request ids and name/value request info. Submit validates, applies any path or query override to
 * the URI, then builds the HttpRequestMessage in a fixed order: custom headers, credential
 * placement, then the body serialized from this same instance. The subclass reads the reply. HTTP
 * failure codes, unreadable bodies, timeouts and caller cancellation each become their own
 * exception type. The synchronous overloads block on the asynchronous one.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Subclasses supply the method name, content type, body writer, reply reader and validation;
    /// members marked both XmlIgnore and JsonIgnore only steer transport.
    /// </summary>
    public abstract class Request<TResponse>
    {
        /// <summary>
        /// Compared as an exact, case-sensitive string; only "GET" and "PUT" change the verb, and
        /// any other value is sent as POST with a body.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        protected virtual string HttpMethod { get; set; } = "POST";
        
        [JsonIgnore]
        [XmlIgnore]
        protected abstract string InternalMethodName { get; }

        [JsonIgnore]
        [XmlIgnore]
        protected abstract string RequestContentType { get; }

        /// <summary>
        /// Written as the method attribute of the XML root element; JsonIgnore keeps it out of JSON
        /// bodies.
        /// </summary>
        [JsonIgnore]
        [XmlAttribute("method")]
        public abstract string MethodName { get; set; }
        
        protected abstract TResponse DeserializeResponse(Stream stream);
        /// <summary>
        /// An InvalidOperationException thrown here is reported by Submit as an ApiClientException
        /// carrying the reply status and reason.
        /// </summary>
        protected abstract Task<TResponse> DeserializeResponseAsync(Stream stream, CancellationToken cancellationToken);
        /// <summary>
        /// Receives this instance as request; called only for non-GET verbs and only after
        /// Credential has been set for the current call.
        /// </summary>
        protected abstract void SerializeRequest(Stream stream, Request<TResponse> request);
        /// <summary>
        /// Runs inside Submit before the credential and URI null checks, so an invalid request
        /// never reaches the network and reports that error first.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Copied into every outgoing request by AddCustomHeaders, before the credential header is
        /// added.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public NameValueCollection ClientCustomHeaders{ get; set; } = new NameValueCollection();

        /// <summary>
        /// Null or false leaves placement to the caller's flag; true forces the bearer header even
        /// when the caller passed false, since the two are ORed.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        protected virtual bool? OverrideSubmitCredentialInHeader => null;

        [JsonIgnore]
        [XmlElement("credentials")]
        public virtual Credential Credential { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public virtual bool IsPotentiallyLongRunning => false;

        [JsonIgnore]
        public virtual string UniqueName => typeof(TResponse).Name;

        /// <summary>
        /// When non-empty, replaces only the path of the URI passed to Submit.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string UriPathOverride{ get; set; }

        /// <summary>
        /// When non-empty, replaces only the query of the URI passed to Submit.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string UriQueryOverride{ get; set; }

        /// <summary>
        /// Converts only when the status is RequestCanceled and the token was actually cancelled;
        /// otherwise it returns and the caller rethrows the original exception.
        /// </summary>
        protected void ThrowOnCancellation(WebException webException, CancellationToken cancellationToken)
        {
            if (webException == null) {
                throw new ArgumentNullException("webException");
            }
            if (webException.Status == WebExceptionStatus.RequestCanceled && cancellationToken.IsCancellationRequested) {
                throw new OperationCanceledException(webException.Message, webException, cancellationToken);
            }
        }

        /// <summary>
        /// The base value false makes every non-2xx status throw ApiClientException; returning true
        /// lets such a reply be parsed like a success.
        /// </summary>
        protected virtual bool ShouldDeserializeNonSuccessfulHttpResponse(HttpResponseMessage httpResponse)
        {
            return false;
        }

        protected virtual void AddCustomHeaders(HttpRequestMessage request)
        {
            if (request == null) {
                throw new ArgumentNullException("request");
            }
            // Enumerating a NameValueCollection yields its keys, and the indexer joins all values
            // of a key with commas, so key X added with "a" and "b" is sent as one header "X:
            // a,b". A content-only header name such as Content-Type makes Headers.Add throw.
            foreach (var header in ClientCustomHeaders) {
                request.Headers.Add((string) header, ClientCustomHeaders[(string) header]);
            }
        }

        /// <summary>
        /// Blocks on Result with CancellationToken.None, so a failure surfaces wrapped in an
        /// AggregateException rather than as the bare exception.
        /// </summary>
        public TResponse Submit(Credential credential, bool submitCredentialInHeader, Uri uri, int timeout, IHttpClientFactory httpClientFactory)
        {
            var task = Submit(credential, submitCredentialInHeader, uri, timeout, httpClientFactory, CancellationToken.None);
            return task == null ? default(TResponse) : task.Result;
        }

        /// <summary>
        /// Same blocking wrapper, with a caller-supplied executor in place of one built around a
        /// new HttpClient.
        /// </summary>
        public TResponse Submit(Credential credential, bool submitCredentialInHeader, Uri uri, int timeout, IWebRequestExecutor webRequestExecutor, IHttpClientFactory httpClientFactory)
        {
            var task = Submit(credential, submitCredentialInHeader, uri, timeout, webRequestExecutor, httpClientFactory, CancellationToken.None);
            return task == null ? default(TResponse) : task.Result;
        }

        public virtual async Task<TResponse> Submit(Credential credential, bool submitCredentialInHeader, Uri uri, int timeout, IHttpClientFactory httpClientFactory, CancellationToken cancellationToken)
        {
            // A null executor makes the main overload build a WebRequestExecutor around its own
            // HttpClient.
            return await Submit(credential, submitCredentialInHeader, uri, timeout, null, httpClientFactory, cancellationToken).ConfigureAwait(false);
        }

        public virtual async Task<TResponse> Submit(Credential credential,
                                            bool submitCredentialInHeader,
                                            Uri uri,
                                            int timeout,
                                            IWebRequestExecutor webRequestExecutor,
                                            IHttpClientFactory httpClientFactory,
                                            CancellationToken cancellationToken)
        {
            if(httpClientFactory is null)
            {
                throw new ArgumentNullException(nameof(httpClientFactory));
            }

            Validate();

            if (credential == null) {
                throw new ArgumentNullException("credential");
            }
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }

            // Overrides are applied before the client exists, so the request targets the rebuilt
            // URI.
            uri = GetRequestUriBasedOnOverride(uri);

            using (var httpClient = httpClientFactory.CreateClient())
            {

                var httpMethod = GeHttpRequestMethod();

                // Zero or less keeps the client's default; 30000 sets a 30-second limit whose
                // expiry arrives below as TaskCanceledException.
                if (timeout > 0)
                {
                    // httpClient.Timeout is set here as a workaround for the fact that (AFAIK) HttpClientHandler
                    // doesn't have (or expose) an equivalent for HttpWebRequest.ReadWriteTimeout.
                    httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                }

                using (var request = new HttpRequestMessage(httpMethod, uri))
                {
                    try
                    {
                        // Order matters: SetRequestCredential rewrites this instance's Credential
                        // and SetRequestContent then serializes this instance, so swapping them
                        // would put the previous credential into the body.
                        AddCustomHeaders(request);
                        SetRequestCredential(credential, submitCredentialInHeader, request);
                        SetRequestContent(request);
                        // A caller-supplied executor is used as given; otherwise one is built
                        // around the client created above.
                        webRequestExecutor = webRequestExecutor ?? new WebRequestExecutor(httpClient);
                        using (var response = await webRequestExecutor.GetResponseAsync(request, cancellationToken).ConfigureAwait(false))
                        {
                            // interesting note, deserializing in Http mode does not use streaming at all,
                            // we're now loading the entire (potentially huge) response in memory.
                            // This is likely to be less of an issue than it appears - almost all of our calls would 
                            // parse to a very small amount of RAM consumption and those that don't are rare enough 
                            // to not bother investigating hybrid solutions.
                            if (!response.IsSuccessStatusCode && !ShouldDeserializeNonSuccessfulHttpResponse(response))
                            {
                                // Thrown outside the inner try, so it is not rewrapped as a
                                // deserialization failure and passes both outer catches unchanged.
                                throw new ApiClientException(response.StatusCode, response.ReasonPhrase);
                            }
                            try
                            {
                                // Reached by a 2xx reply, or by a non-2xx one that
                                // ShouldDeserializeNonSuccessfulHttpResponse accepted.
                                using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                                {
                                    return await DeserializeResponseAsync(responseStream, cancellationToken).ConfigureAwait(false);
                                }
                            }
                            catch (InvalidOperationException ex)
                            {
                                // Invalid XML
                                var reason = "Failed to deserialize http response";
                                // Keeps the reply status and reason alongside the innermost cause
                                // from GetBaseException.
                                throw new ApiClientException(response.StatusCode, response.ReasonPhrase, reason, ex.GetBaseException());
                            }
                        }
                    }
                    catch (TaskCanceledException tEx)
                    {
                        var timeoutException = tEx.InnerException ?? tEx;
                        // An inner TimeoutException, or a cancellation the caller's token did not
                        // request, is reported as a timeout; with timeout 5000 the message ends
                        // "is 5000 milliseconds". Only a cancelled caller token leads to
                        // OperationCanceledException.
                        if (tEx.InnerException is TimeoutException || !cancellationToken.IsCancellationRequested)
                        {
                            throw new PlanningClientException(String.Format("The request timed out, the timeout value is {0} milliseconds", timeout), timeoutException);
                        }

                        var info = tEx.InnerException?.Message ?? tEx.Message;
                        throw new OperationCanceledException(info, timeoutException, cancellationToken);
                    }
                    catch (HttpRequestException rEx) when (rEx.InnerException is WebException webException)
                    {
                        // we're going to catch it here and then throw if it matches our criteria, otherwise, throw the original exception
                        ThrowOnCancellation(webException, cancellationToken);
                        // Rethrows the original HttpRequestException with its stack when
                        // ThrowOnCancellation did not convert it.
                        throw;
                    } 
                }
            }
        }

        /// <summary>
        /// The URI is rebuilt through UriBuilder even without overrides; with UriPathOverride
        /// "v2/call", a path /api/call becomes /v2/call while scheme, host, port and query stay. A
        /// null or empty override leaves its part unchanged.
        /// </summary>
        private Uri GetRequestUriBasedOnOverride(Uri uri)
        {
            var urlOverride = uri;

            var uriBuilder = new UriBuilder(uri);
            if (!string.IsNullOrEmpty(UriPathOverride))
            {
                uriBuilder.Path = UriPathOverride;
            }
            if (!string.IsNullOrEmpty(UriQueryOverride))
            {
                uriBuilder.Query = UriQueryOverride;
            }
            urlOverride = uriBuilder.Uri;

            HttpClientFactory.EnsureServicePointSafety(urlOverride);
            return urlOverride;
        }

        /// <summary>
        /// Exact, case-sensitive match: "GET" and "PUT" map to their verbs, and every other value,
        /// including "get" or "DELETE", yields POST.
        /// </summary>
        private HttpMethod GeHttpRequestMethod()
        {
            var httpMethod = System.Net.Http.HttpMethod.Post;

            if (this.HttpMethod == "GET")
            {
                httpMethod = System.Net.Http.HttpMethod.Get;
            }
            else if (this.HttpMethod == "PUT")
            {
                httpMethod = System.Net.Http.HttpMethod.Put;
            }

            return httpMethod;
        }

        private void SetRequestContent(HttpRequestMessage request)
        {
            // GET requests carry neither a body nor a content type.
            if (this.HttpMethod != "GET")
            {
                var memoryStream = new MemoryStream();

                // WHY: we're not using the httpRequest.Body stream 
                // because it throws sync operation not allowed exceptions on the thread pool
                // (this is a workaround).
                SerializeRequest(memoryStream, this);

                // StreamContent reads from the current position, so without rewinding after the
                // write the body would be empty.
                memoryStream.Seek(0, SeekOrigin.Begin);

                // The memory stream belongs to the content from here on and is released when the
                // request message is disposed.
                request.Content = new StreamContent(memoryStream);
                // Encoding.UTF8.WebName is "utf-8", so a content type of text/xml goes out as
                // text/xml; charset=utf-8.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue(RequestContentType)
                {
                    CharSet = Encoding.UTF8.WebName
                };
            }
        }

        private void SetRequestCredential(Credential credential, bool submitCredentialInHeader, HttpRequestMessage request)
        {
            // Header mode sends the ticket as a bearer token and cuts the body credential down to
            // one built from InstanceInfo; body mode puts the caller's credential itself on this
            // instance.
            if (submitCredentialInHeader || OverrideSubmitCredentialInHeader.GetValueOrDefault())
            {
                request.Headers.Add("Authorization", "Bearer " + credential.Ticket);
                // A null InstanceInfo or empty InstanceCode leaves Credential null, so the body
                // carries no credentials element.
                if (!String.IsNullOrEmpty(credential.InstanceInfo?.InstanceCode))
                {
                    Credential = new Credential(credential.InstanceInfo);
                }
                else
                {
                    Credential = null;
                }
            }
            else
            {
                Credential = credential;
            }
        }

    }

    /// <summary>
    /// Carries a Guid as the id attribute of a Request root element; XmlSerializer needs the
    /// parameterless constructor to create instances.
    /// </summary>
    [XmlRoot("Request")]
    public class RequestId
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public RequestId()
        {
        }

        public RequestId(Guid requestId)
        {
            Id = requestId.ToStringShort();
        }
    }

    // WHY: This is a proprietary specification (it Implements IXmlSerializible) the intention of which
    // is purely to avoid creating yet another class with a custom ReadXml that's only used in the
    // context of this response.
    public class RequestInfo : IXmlSerializable
    {
        /// <summary>
        /// Keeps traits in document order, duplicates included; on write each trait becomes one
        /// child element.
        /// </summary>
        public Collection<RequestInfoTrait> Traits { get; } = new Collection<RequestInfoTrait>();

        public void ReadXml(XmlReader reader)
        {
            // Consumes the whole current element; each child yields one trait, so a child with
            // empty text makes RequestInfoTrait throw.
            var element = XNode.ReadFrom(reader) as XElement;

            // Cleared first so reading into a reused instance does not append to earlier traits.
            Traits.Clear();

            foreach (var item in element.Elements())
            {
                // DecodeName reverses EncodeName, e.g. an element named my_x0020_key yields the
                // name "my key".
                Traits.Add(new RequestInfoTrait(
                    XmlConvert.DecodeName(item.Name.LocalName),
                    item.Value));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // EncodeName turns any trait name into a valid element name, e.g. "my key" becomes
            // my_x0020_key.
            writer.Write(Traits.Select(p => new XElement(XmlConvert.EncodeName(p.Name), p.Value)));
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }

    /// <summary>
    /// Also a Tuple, so Item1 and Item2 equal Name and Value, and two traits holding the same pair
    /// compare equal.
    /// </summary>
    public class RequestInfoTrait : Tuple<string, string>
    {
        public string Name { get; }
        public string Value { get; }

        public RequestInfoTrait(string name, string value) : base(name, value)
        {
            // Null or empty name or value throws ArgumentException naming the offending parameter.
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
            if (string.IsNullOrEmpty(value)) {
                throw new ArgumentException("Value can't be null or empty.", "value");
            }

            Name = name;
            Value = value;
        }
    }
}
