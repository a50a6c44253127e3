using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Permissions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Client
{
    internal class MetricMessage : LogMessageCore
    {
        public string MetricType { get; init; }
        public double? MetricValue { get; init; }
    }

    public class MetricMessageJsonFormatter : LogMessageJsonFormatter
    {
        public MetricMessageJsonFormatter(string userIdentifier, IEnumerable<KeyValuePair<string, string>> additionalInfo) : base(userIdentifier, additionalInfo) { }
        /// <summary>
        /// The exception and formatter arguments are not used; the output is built only from the
        /// state's properties.
        /// </summary>
        public override string Format<TState>(LogLevel level, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var properties = GetProperties(state);
            MetricMessage result = new MetricMessage
            {
                MetricType = GetStringValue(properties, nameof(MetricMessage.MetricType)),
                MetricValue = GetValue<double?>(properties, nameof(MetricMessage.MetricValue)),
            };
            SetCommonProperties(result, state, null, properties);
            return MessageJsonSerializer.ToJson(result);
        }
    }

    /// <summary>
    /// Request to logout from the planning server
    /// </summary>
    public class LogoutRequest : JsonRequest<JsonResponse>
    {
        /// <summary>
        /// The returned resource will always use Get
        /// </summary>
        protected override string HttpMethod => "GET";

        /// <summary>
        /// Gets the name of this api
        /// </summary>
        [JsonIgnore]
        public override string MethodName
        {
            // The API name is the type name itself. JsonIgnore keeps it out of the serialized
            // request body.
            get { return nameof(LogoutRequest); }
        }

        /// <summary>
        /// Derived classes can provide optional deserialization
        /// </summary>
        /// <param name="stream">The stream to read data from and populate response with</param>
        /// <returns>A populated response</returns>
        protected override async Task<JsonResponse> DeserializeResponseAsync(Stream stream, CancellationToken cancellationToken)
        {
            // The response body is never read. A logout that reaches this point is always reported
            // as successful.
            return await Task.FromResult(new JsonResponse { Success = true }).ConfigureAwait(false);
        }
    }

    [XmlRoot(RootElementName)]
    public sealed class Message : IXmlSerializable
    {
        private const string RootElementName = "message";
        private const string MessageTypeAttributeName = "type";
        private const string KeyAttributeName = "key";
        private const string ValuesAttributeName = "values";

        [JsonIgnore]
        public bool HasNoKey
        {
            // Null and empty keys count the same here, and HandleMessages skips every such
            // message.
            get { return string.IsNullOrEmpty(this.Key); }
        }

        [JsonPropertyName("type")]
        public MessageType MessageType { get; set; }

        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("values")]
        public string Values { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here; the schema is not supplied through this method.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if(reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // MoveToContent skips the declaration, whitespace and comments so that ReadFrom starts
            // on the message element. ReadFrom then advances the reader past that element.
            reader.MoveToContent();

            // Read entire message element into memory since this has been known to
            // use up to 1gig of memory.
            XElement message = XNode.ReadFrom(reader) as XElement;

            // The null-conditional reads leave Key, Values and Text null when the node read is not
            // an element.
            this.Key = message?.Attribute(KeyAttributeName)?.Value;
            this.Values = message?.Attribute(ValuesAttributeName)?.Value;
            // XElement.Value concatenates all descendant text, so nested markup inside a message
            // is flattened into plain text.
            this.Text = message?.Value;

            // None is the fallback passed for a missing type attribute. WriteXml omits the
            // attribute for None, so None round-trips through the missing attribute.
            this.MessageType = message.GetAttributeValue<MessageType>(MessageTypeAttributeName, MessageType.None);
        }

        public void WriteXml(XmlWriter writer)
        {
            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if(this.MessageType != MessageType.None)
            {
                // The enum name is written in upper case, so Error becomes "ERROR".
                writer.WriteAttributeString(MessageTypeAttributeName, this.MessageType.ToString().ToUpper(CultureInfo.CurrentCulture));
            }

            // Empty keys and values are omitted rather than written as empty attributes. When read
            // back they therefore come out null, not empty.
            if(!string.IsNullOrEmpty(this.Key))
            {
                writer.WriteAttributeString(KeyAttributeName, this.Key);
            }

            if(!string.IsNullOrEmpty(this.Values))
            {
                writer.WriteAttributeString(ValuesAttributeName, this.Values);
            }

            // Attributes must be written before any content, so the text is written last.
            writer.WriteValue(this.Text);
        }
    }

    public class MessageCollection : Collection<Message>, IXmlSerializable, IEnumerable
    {
        private const string MessagesSetElementName = "messages";
        private const string MessageElementName = "message";

        public MessageCollection() : base()
        {}

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if(reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();

            // Read entire message element into memory since this has been known to
            // use up to 1gig of memory.
            XElement messages = XNode.ReadFrom(reader) as XElement;
            messages.AssertName(MessagesSetElementName);

            // Only child elements named "message" are read; any other children are ignored. Each
            // child gets its own reader so that Message.ReadXml consumes just that element.
            if (messages != null && messages.Name.LocalName.Equals(MessagesSetElementName, StringComparison.Ordinal))
            {
                foreach(XElement m in messages.Elements(MessageElementName))
                {
                    var message = new Message();
                    message.ReadXml(m.CreateReader());

                    this.Add(message);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            foreach (Message message in this)
            {
                // Message.WriteXml writes only attributes and text, so the collection writes each
                // message element around it. The outer "messages" element is written by the
                // serializer that calls this method.
                writer.WriteStartElement(MessageElementName);
                message.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The base class of the response for the various metadata queries
    /// </summary>
    public abstract class MetadataResponse : XmlResponse
    {
        /// <summary>
        /// Gets and sets the current version of the metadata
        /// </summary>
        [XmlAttribute("currentVersion")]
        public string CurrentVersion { get; set; }

        /// <summary>
        /// Used to check if output should serialize CurrentVersion
        /// </summary>
        /// <returns>True if CurrentVersion was set in the input</returns>
        public bool ShouldSerializeCurrentVersion()
        {
            // The currentVersion attribute is written only when non-empty, so an empty string and
            // null both leave it out.
            return !string.IsNullOrEmpty(CurrentVersion);
        }

        /// <summary>
        /// True if the request is obsolete.  Note, present but false is
        /// different from missing.  Hence on the set, the planning engine
        /// actually reads a string and decodes it as a boolean.
        /// </summary>
        [XmlAttribute("obsolete")]
        public bool Obsolete
        {
            // An attribute that is absent reads as false, but the nullable field still records
            // whether it was present.
            get { return obsolete ?? false;  }
            set { obsolete = value;  }
        }

        public bool ShouldSerializeObsolete()
        {
            // XmlSerializer calls this pattern. Obsolete is written only when it was set, so a
            // value that was present but false is written back, while an absent one stays absent.
            return obsolete != null;
        }

        private bool? obsolete;
    }

    /// <summary>
    /// The request object for getModelMessages
    /// </summary>
    [XmlRoot("call")]
    public class ModelMessagesRequest : XmlRequest<ModelMessagesResponse>
    {
        /// <summary>
        /// API name for get model messages
        /// </summary>
        internal const string ApiName = "getModelMessages";

        /// <summary>
        /// Gets the method name for this operation
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }
    }

    /// <summary>
    /// The response object for getModelMessages
    /// </summary>
    [XmlRoot("response")]
    public class ModelMessagesResponse : XmlResponse
    {}

    /// <summary>
    /// Contains the infomation about model version
    /// </summary>
    public class ModelVersion
    {
        /// <summary>
        /// Gets/Sets the matches flag
        /// </summary>
        [XmlElement("matches")]
        public bool Matches { get; set; }

        /// <summary>
        /// Gets/Sets the model version
        /// </summary>
        [XmlElement("currentVersion")]
        public string CurrentVersion { get; set; }
    }

    /// <summary>
    /// Output of the XmlGetModelVersion operation
    /// </summary>
    public class ModelVersionOutput
    {
        /// <summary>
        /// Gets/Sets the model version
        /// </summary>
        [XmlElement("modelVersion")]
        public ModelVersion ModelVersion { get; set; }

        /// <summary>
        /// Gets/Sets the message in the output
        /// </summary>
        [XmlElement("hasMessages")]
        public bool HasMessages { get; set; }
    }

    /// <summary>
    /// The request object for getModelVersion
    /// </summary>
    [XmlRoot("call")]
    public class ModelVersionRequest : XmlRequest<ModelVersionResponse>
    {
        /// <summary>
        /// API name for get model version
        /// </summary>
        internal const string ApiName = "getModelVersion";

        /// <summary>
        /// Gets the method name for this operation
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }
    }

    /// <summary>
    /// The response object for getModelVersion
    /// </summary>
    [XmlRoot("response")]
    public class ModelVersionResponse : XmlResponse
    {
        /// <summary>
        /// Gets/sets the model version and if has message flag
        /// </summary>
        [XmlElement("output")]
        public ModelVersionOutput Output { get; set; }
    }

    /// <summary>
    /// A client to communicate with an instance of the planning server
    /// </summary>
    public sealed class PlanningClient : IDataProvider
    {
        // standard wait time for a request to complete, five minutes
        private static readonly int standardRequestTimeout = (int)TimeSpan.FromMinutes(5.0).TotalMilliseconds;

        // default wait time for long running requests
        private static readonly TimeSpan defaultLongRunningRequestTimeout = TimeSpan.FromMinutes(30);

        private readonly Uri uri;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ICredential credential;
        private readonly IRequestCustomization requestCustomization;
        private readonly InstanceInfo instanceInfo;
        private readonly int longRunningRequestTimeout;

        /// <summary>
        /// Initialize a new instance of the <see cref="PlanningClient"/> class using the supplied uri
        /// and credentials, with the default long-running timeout and no instance info.
        /// </summary>
        /// <param name="uri">The uri of the planning server instance to connect to</param>
        /// <param name="credential">The user's credentials</param>
        /// <param name="requestCustomization">Optional request customizations for navigation overrides such as odata, swagger, etc.</param>
        /// <param name="httpClientFactory">The <see cref="IHttpClientFactory"/> to use in requests.</param>
        public PlanningClient(Uri uri, ICredential credential, IRequestCustomization requestCustomization, IHttpClientFactory httpClientFactory)
            : this(uri, credential, requestCustomization, 0, null, httpClientFactory)
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="PlanningClient"/> class using the supplied uri
        /// and credentials.
        /// </summary>
        /// <param name="uri">The uri of the planning server instance to connect to</param>
        /// <param name="credential">The user's credentials</param>
        /// <param name="requestCustomization">Optional request customizations for navigation overrides such as odata, swagger, etc.</param>
        /// <param name="overrideTimeout">The amount of time to wait, in milliseconds, before declaring a long running request timed out.</param>
        /// <param name="instanceInfo"><see cref="InstanceInfo"/> specified for the client.</param>
        /// <param name="httpClientFactory">The <see cref="IHttpClientFactory"/> to use in requests.</param>
        public PlanningClient(Uri uri, ICredential credential, IRequestCustomization requestCustomization, int overrideTimeout, InstanceInfo instanceInfo, IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.uri = uri ?? throw new ArgumentNullException(nameof(uri));
            this.credential = credential ?? throw new ArgumentNullException(nameof(credential));
            this.requestCustomization = requestCustomization;
            // Zero or a negative override selects the default of 30 minutes, which is 1,800,000
            // ms. Any positive value is used as milliseconds without change.
            this.longRunningRequestTimeout = overrideTimeout <= 0 ? (int)defaultLongRunningRequestTimeout.TotalMilliseconds : overrideTimeout;
            // A null instance info is replaced here so later reads such as InstanceCode need no
            // null check.
            this.instanceInfo = instanceInfo ?? new InstanceInfo(null);
        }

        /// <summary>
        /// Submits the request to the planning server
        /// </summary>
        /// <typeparam name="TResponse">The response type expected of the request</typeparam>
        /// <param name="request">The request to submit</param>
        /// <returns>The response from the planning server</returns>
        public TResponse Submit<TResponse>(Request<TResponse> request)
            where TResponse : Response
        {
            try
            {
                return SubmitAsync(request, CancellationToken.None).Result;
            }
            catch (AggregateException aggregateException)
            {
                // Callers of the blocking overload receive the planning exception itself rather
                // than the AggregateException wrapper. Only the first inner exception is rethrown,
                // and it is rethrown from this point.
                throw aggregateException.Flatten().InnerException;
            }
        }

        /// <summary>
        /// Submits the request to the planning server
        /// </summary>
        /// <typeparam name="TResponse">The response type expected of the request</typeparam>
        /// <param name="request">The request to submit</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>The response from the planning server</returns>
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken)
            where TResponse : Response
        {
            request.CheckNotNull("request");

            // A fresh credential wraps the user's credential for each call and is disposed once
            // the response has been handled.
            using (Credential apiCredentials = new Credential(this.credential, this.instanceInfo))
            {
                if (this.requestCustomization?.CustomHeaders != null)
                {
                    request.ClientCustomHeaders.Add(this.requestCustomization.CustomHeaders);
                }

                // Add any overrides to the request
                if (this.requestCustomization != null)
                {
                    request.UriPathOverride = this.requestCustomization.GetUriOverridePath(request, this.uri);
                    request.UriQueryOverride = this.requestCustomization.GetUriOverrideQuery(request, this.instanceInfo.InstanceCode);
                }

                // Get the actual response for the request
                TResponse response = await request.Submit(apiCredentials, this.requestCustomization?.EnableBearerAuthentication ?? false, this.uri, request.IsPotentiallyLongRunning ? longRunningRequestTimeout : standardRequestTimeout, this.httpClientFactory, cancellationToken).ConfigureAwait(false);

                // Check success or failure and handle specific messages as necessary
                if (response != null && !response.Success && response.Messages != null && !(request is Cancel.CancelRequest))
                {
                    PlanningClient.HandleMessages(response.Messages);
                }

                if (response != null)
                {
                    // The effective date comes from the credential's instance info after the call.
                    // It is null when that info is null.
                    response.EffectiveDate = apiCredentials.InstanceInfo?.EffectiveDate;
                }

                return response;
            }
        }

        /// <summary>
        /// Processes the messages returned by the server.  The first message that
        /// has a key and is not informational is turned into an exception.  If
        /// there are only other messages, a general exception is thrown.
        /// </summary>
        /// <param name="messages">Messages returned by the server</param>
        /// <exception cref="PlanningAuthenticationException">Thrown if message key is "error-authentication-failure" or "invalid-credentials"</exception>
        /// <exception cref="PlanningAuthorizationException">Thrown if message key is "error-authorization-failure"</exception>
        /// <exception cref="PlanningVersionException">Thrown if message key is "illegal-api-version"</exception>
        /// <exception cref="MaxSecuredFiltersExceededException">Thrown if message key is "maxSecuredDimFilterCombinationsReached"</exception>
        /// <exception cref="PlanningClientException">Thrown for any other message</exception>
        private static void HandleMessages(MessageCollection messages)
        {
            // Every branch of the switch throws, so only the first message that is not Info and
            // has a key decides the exception; the messages after it are never examined.
            foreach (var m in messages.Where(m => m.MessageType != MessageType.Info && !m.HasNoKey))
            {
                switch (m.Key)
                {
                    case "error-authentication-failure":
                    case "invalid-credentials":
                        {
                            throw new PlanningAuthenticationException(m.Key);
                        }
                    case "error-authorization-failure":
                        {
                            throw new PlanningAuthorizationException(m.Text, m.Key);
                        }
                    case "illegal-api-version":
                        {
                            throw new PlanningVersionException(m.Key);
                        }
                    case "maxSecuredDimFilterCombinationsReached":
                        {
                            MaxSecuredFiltersExceededException maxSecuredFiltersExceededException = new MaxSecuredFiltersExceededException(m.Text, m.Key);

                            if (!string.IsNullOrEmpty(m.Values))
                            {
                                string[] values = m.Values.Split(Separators.Comma, StringSplitOptions.RemoveEmptyEntries);

                                // Only add the values if there are at least 2 of them
                                if (values.Length >= 2)
                                {
                                    maxSecuredFiltersExceededException.Data.Add("SecuredDimensions", values[0]);
                                    maxSecuredFiltersExceededException.Data.Add("Combinations", values[1]);
                                }
                            }

                            throw maxSecuredFiltersExceededException;
                        }
                    case "model-version-mismatch":
                        {
                            // A mismatch reported with any type other than Error carries only the
                            // key. An Error mismatch also carries the server text.
                            if (m.MessageType != MessageType.Error)
                            {
                                throw new PlanningClientException(m.Key);
                            }

                            throw new PlanningClientException(m.Text, m.Key);
                        }
                    case "show-message":
                    case "500":
                        {
                            throw new PlanningClientException(m.Text, m.Key);
                        }
                    default:
                        throw new PlanningClientException(m.Key);
                }
            }

            // Reached only when no message qualified, for example when every message is Info or
            // has no key. An empty collection returns without throwing, so the caller still gets
            // the unsuccessful response.
            if (messages.Any())
            {
                throw new PlanningClientException();
            }
        }
    }
}
