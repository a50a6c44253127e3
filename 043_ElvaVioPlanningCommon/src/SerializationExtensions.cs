/*
 * Turns a credential XML element into the token credential type named by the element, and checks
 * that a credential's type fits a connection's type.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    internal static class SerializationExtensions
    {
        public static TokenCredential ToTokenCredential(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            TokenCredential tokenCredential = null;

            // Only the local name is compared, so any XML namespace is ignored.
            switch (element.Name.LocalName)
            {
                case "financialsTokenCredential":
                    tokenCredential = new FinancialsTokenCredential();
                    break;

                case "planningTokenCredential":
                    tokenCredential = new PlanningTokenCredential();
                    break;
            }

            // An unknown element name returns null instead of throwing.
            if (tokenCredential == null)
            {
                return null;
            }

            tokenCredential.FromXmlElement(element);
            return tokenCredential;
        }

        public static bool IsValid(this TokenCredential tokenCredential, Connection.ConnectionInfo info)
        {
            if (tokenCredential == null)
            {
                throw new ArgumentNullException(nameof(tokenCredential));
            }

            var connectionType = ConnectionInfoTypeHelper.GetConnectionType(info);

            // Only Financials and Planning connections are checked. For any other connection type,
            // every credential is accepted.
            if (connectionType == ConnectionType.Financials
                && !(tokenCredential is FinancialsTokenCredential))
            {
                return false;
            }

            if (connectionType == ConnectionType.Planning
                && !(tokenCredential is PlanningTokenCredential))
            {
                return false;
            }

            return true;
        }
    }
}
