using System;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    public class TokenCredential : ICredential
    {
        #region Attribute and element names

        /// <summary>
        /// The same name serves as the XML attribute and the JSON property.
        /// </summary>
        protected const string TokenAttributeName = "token";

        #endregion Attribute and element names

        /// <summary>
        /// Gets the element name for the xml representing this credential type.
        /// </summary>
        public virtual string XmlElementName => "tokenCredential";

        public string Token { get; protected set; }

        public virtual string UserIdentifier => null; // access and refresh tokens in the oauth model are not explicit for the user, this would handle the userId of the filter.

        /// <summary>
        /// Leaves Token null until FromString or FromXmlElement sets it.
        /// </summary>
        public TokenCredential() { }

        public TokenCredential(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", TokenAttributeName);
            }

            this.Token = token;
        }

        public virtual string ToPersistentString()
        {
            XElement root = new XElement(this.XmlElementName);

            // A null token adds no attribute, and an empty one is written as token="".
            root.SetAttributeValue(TokenAttributeName, this.Token);
            return root.ToString();
        }

        public string ToJson()
        {
            var jsonRoot = new JsonObject();
            this.AddJsonProperties(jsonRoot);
            return jsonRoot.ToJsonString();
        }

        /// <summary>
        /// Add properties to jsonRoot for serialization to json. Overridable for use in subclasses.
        /// </summary>
        /// <param name="jsonRoot">The root JsonObject to which properties are added.</param>
        protected virtual void AddJsonProperties(JsonObject jsonRoot)
        {
            Throw.IfNull(jsonRoot, nameof(jsonRoot));
            // JsonObject.Add throws on a repeated name, so overrides must not add "token" again.
            jsonRoot.Add(TokenAttributeName, this.Token);
        }

        /// <summary>
        /// Empty input leaves the current token unchanged. Any other text becomes the token as it
        /// is, without parsing.
        /// </summary>
        public virtual void FromString(string credential)
        {
            if (string.IsNullOrEmpty(credential))
            {
                return;
            }

            this.Token = credential;
        }

        public virtual void FromXmlElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            this.Token = element.GetAttributeValue(TokenAttributeName);
        }

        protected virtual XElement ToXmlElement()
        {
            var root = new XElement(this.XmlElementName);

            // Unlike ToPersistentString, an empty token is omitted here.
            if (!string.IsNullOrEmpty(this.Token))
            {
                root.SetAttributeValue(TokenAttributeName, this.Token);
            }

            return root;
        }

        public bool IsValid()
        {
            bool isValid = !string.IsNullOrEmpty(this.Token);

            return isValid;
        }

        /// <summary>
        /// A token credential never matches another credential by user.
        /// </summary>
        public virtual bool UserEquals(ICredential credential)
        {
            return false;
        }

        public virtual void UpdateConnectionInfo(ConnectionInfo info)
        {
        }
    }
}
