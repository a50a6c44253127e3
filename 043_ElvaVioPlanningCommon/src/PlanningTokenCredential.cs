using System;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Represents a token credential for a Planning connection.
    /// </summary>
    public class PlanningTokenCredential : TokenCredential
    {
        /// <summary>
        /// The same key names the XML attribute and the JSON property, so both formats store the
        /// user under "username".
        /// </summary>
        protected const string UserNameAttributeName = "username";

        /// <summary>
        /// Gets URL to Planning API service.
        /// </summary>
        public Uri PlanningApiUrl { get; private set; }

        /// <summary>
        /// Gets the XML element name.
        /// </summary>
        public override string XmlElementName => "planningTokenCredential";

        /// <summary>
        /// Gets the user name associated with this credential.
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Gets the user identifier of the user associated with this credential.
        /// </summary>
        public override string UserIdentifier => this.UserName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningTokenCredential"/> class.
        /// </summary>
        public PlanningTokenCredential()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningTokenCredential"/> class.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="userName">The user name.</param>
        public PlanningTokenCredential(string token, string userName)
            : base(token)
        {
            // These checks run after base(token), so the base constructor always sees the raw
            // token, including null.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(userName));
            }

            UserName = userName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningTokenCredential"/> class.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="planningApiUrl">The planning api url.</param>
        public PlanningTokenCredential(string token, string userName, Uri planningApiUrl)
            : this(token, userName)
        {
            // Only this overload sets the API URL and requires it to be non-null; the two-argument
            // constructor leaves it null.
            this.PlanningApiUrl = Throw.IfNull(planningApiUrl, nameof(planningApiUrl));
        }

        /// <summary>
        /// Converts this class instance into a string that can be stored in a persistent location or
        /// passed between processes.
        /// </summary>
        /// <returns>The persistent <see cref="string"/> representation of this class instance.</returns>
        public override string ToPersistentString()
        {
            // Persisted output is always XML, even though FromString also accepts JSON.
            var element = this.ToXmlElement();
            return element.ToString();
        }

        /// <summary>
        /// Adds the JSON properties.
        /// </summary>
        /// <param name="jsonRoot">The json root.</param>
        protected override void AddJsonProperties(JsonObject jsonRoot)
        {
            Throw.IfNull(jsonRoot, nameof(jsonRoot));
            base.AddJsonProperties(jsonRoot);

            // JsonObject.Add throws on a duplicate key, so the base must never write "username" or
            // "PlanningApiUrl".
            jsonRoot.Add(UserNameAttributeName, this.UserName);
            if (this.PlanningApiUrl != null)
            {
                jsonRoot.Add("PlanningApiUrl", this.PlanningApiUrl?.ToString());
            }
        }

        /// <summary>
        /// Returns an XML representation of the current instance.
        /// </summary>
        /// <returns>The <see cref="XElement"/> instance that represents the current <see cref="PlanningTokenCredential"/> instance.</returns>
        protected override XElement ToXmlElement()
        {
            var element = base.ToXmlElement();

            // The XML form omits an empty user name, while the JSON form above always writes the
            // key.
            if (!string.IsNullOrEmpty(this.UserName))
            {
                element.SetAttributeValue(UserNameAttributeName, this.UserName);
            }
            if (this.PlanningApiUrl != null)
            {
                element.SetAttributeValue("PlanningApiUrl", this.PlanningApiUrl);
            }

            return element;
        }

        /// <summary>
        /// Loads the PlanningCredential from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The element.</param>
        public override void FromXmlElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            base.FromXmlElement(element);
            this.UserName = element.GetAttributeValue(UserNameAttributeName);

            string additionalUrl = element.GetAttributeValue("PlanningApiUrl", null);
            // A missing or empty attribute yields null. A non-empty relative or malformed value
            // throws UriFormatException.
            this.PlanningApiUrl = !string.IsNullOrEmpty(additionalUrl) ? new Uri(additionalUrl) : null;
        }

        /// <summary>
        /// Loads this credential from a xml string.
        /// </summary>
        /// <param name="credential">The credential xml string.</param>
        public override void FromString(string credential)
        {
            // Null or empty input leaves every field unchanged and does not throw.
            if (string.IsNullOrEmpty(credential))
            {
                return;
            }

            // Try deserializing from JSON first
            if (this.TryParseFromJson(credential))
            {
                return;
            }

            var element = XElement.Parse(credential);
            this.FromXmlElement(element);
        }

        /// <summary>
        /// Tries to parse credential content as JSON. Returns true if successful.
        /// </summary>
        /// <param name="credential">The credential string to parse.</param>
        /// <returns>True if the string was successfully parsed as JSON and populated the credential fields; otherwise, false.</returns>
        private bool TryParseFromJson(string credential)
        {
            JsonNode jsonNode;

            try
            {
                jsonNode = JsonNode.Parse(credential);
            }
            catch (System.Text.Json.JsonException)
            {
                // Not valid JSON - will fall back to XML parsing
                return false;
            }

            // Extract token from JSON
            this.Token = jsonNode["token"]?.GetValue<string>();
            // Extract userName from JSON
            this.UserName = jsonNode[UserNameAttributeName]?.GetValue<string>();

            string additionalUrl = jsonNode["PlanningApiUrl"]?.GetValue<string>();
            this.PlanningApiUrl = !string.IsNullOrEmpty(additionalUrl) ? new Uri(additionalUrl) : null;

            return true;
        }

        /// <summary>
        /// Determines whether this instance of Queryable is for the same user
        /// as parameter credential.
        /// </summary>
        /// <param name="credential">A Queryable credential.</param>
        /// <returns>true if this instance is for the same user as parameter credential.</returns>
        public override bool UserEquals(ICredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            var planningCredential = credential as PlanningTokenCredential;

            return (planningCredential != null)
                && planningCredential.UserName != null
                && planningCredential.UserName.Equals(this.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Updates connectionInfo with values from the credential if they were not already set.
        /// </summary>
        /// <param name="connectionInfo">A connection info instance.</param>
        public override void UpdateConnectionInfo(ConnectionInfo connectionInfo)
        {
            Throw.IfNull(connectionInfo, nameof(connectionInfo));

            // DataSourceUri is overwritten whenever an API URL is stored, even if it was already
            // set. With no API URL the connection info is left untouched.
            if (this.PlanningApiUrl != null)
            {
                connectionInfo.DataSourceUri = this.PlanningApiUrl;
            }
        }
    }
}
