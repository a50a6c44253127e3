/*
 * A planning token credential that also carries the financial data source URI. The URI is stored
 * as a datasourceuri attribute in XML by ToPersistentString and as a property of the same name in
 * JSON by AddJsonProperties. FromString and FromXmlElement read it back from XML and fail when it
 * is absent. UpdateConnectionInfo copies the URI onto a connection, and two credentials belong to
 * the same user when their user names match ignoring case.
 */
using System;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class FinancialsTokenCredential : PlanningTokenCredential
    {
        private const string DataSourceUriAttributeName = "datasourceuri";

        public override string XmlElementName
        {
            get { return "financialsTokenCredential"; }
        }

        public Uri DataSourceUri
        {
            get;
            private set;
        }

        public override string UserIdentifier 
        {
            get { return UserName; }
        }

        /// <summary>
        /// Leaves DataSourceUri null until FromString or FromXmlElement fills it, which is why
        /// ToPersistentString checks for null.
        /// </summary>
        public FinancialsTokenCredential() { }

        public FinancialsTokenCredential(string token, string userName, Uri dataSourceUri) 
            : base(token, userName)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Value can't be null or empty.", "token");

            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("Value can't be null or empty.", "userName");

            if (dataSourceUri == null)
                throw new ArgumentNullException("dataSourceUri");

            this.DataSourceUri = dataSourceUri;
        }

        public override string ToPersistentString()
        {
            XElement root = this.ToXmlElement();

            if (this.DataSourceUri != null)
                root.SetAttributeValue(DataSourceUriAttributeName, this.DataSourceUri);

            return root.ToString();
        }

        protected override void AddJsonProperties(JsonObject jsonRoot)
        {
            Throw.IfNull(jsonRoot, "jsonRoot");

            base.AddJsonProperties(jsonRoot);
            // DataSourceUri must be set before this runs, since ToString is called on it without a
            // null check.
            jsonRoot.Add(DataSourceUriAttributeName, this.DataSourceUri.ToString());
        }

        public override void FromString(string credential)
        {
            // Null or empty input leaves the credential unchanged instead of throwing.
            if (string.IsNullOrEmpty(credential))
                return;

            XElement root = XElement.Parse(credential);
            this.FromXmlElement(root);
        }

        public override void FromXmlElement(XElement element)
        {
            base.FromXmlElement(element);

            // A null element yields no value, so it fails the same way as a missing attribute.
            string dataSourceUri = element != null ? element.GetAttributeValue(DataSourceUriAttributeName) : null;
            if (string.IsNullOrEmpty(dataSourceUri))
                throw new TokenCredentialDeserializationException("Error deserializing token credential: Missing data source uri");

            // A value that is present but malformed makes the Uri constructor throw
            // UriFormatException, not the deserialization exception.
            this.DataSourceUri = new Uri(dataSourceUri);
        }

        public override bool UserEquals(ICredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            var tokenCredential = credential as FinancialsTokenCredential;
            // Only another FinancialsTokenCredential can match, and names compare ordinally
            // ignoring case, so USER1 and user1 count as the same user.
            return tokenCredential != null && tokenCredential.UserName != null && tokenCredential.UserName.Equals(this.UserName, StringComparison.OrdinalIgnoreCase);
        }

        public override void UpdateConnectionInfo(ConnectionInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Only the data source URI is written; other fields of the connection are left as they
            // are.
            info.DataSourceUri = this.DataSourceUri;
        }
    }
}
