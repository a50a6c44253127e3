// Stands in for the maker's planning service: builds the <response> documents the planning
// client's response classes read.
namespace PlanningService
{
    using System.Xml.Linq;

    /// <summary>
    /// Builders of XML API responses.
    /// </summary>
    public static class Responses
    {
        /// <summary>
        /// A successful response holding the output content.
        /// </summary>
        public static XElement Success(params object[] output)
        {
            return new XElement("response", new XAttribute("success", "true"), new XElement("output", output));
        }

        /// <summary>
        /// A failed response with one error message, as the client's message handling reads it.
        /// </summary>
        public static XElement Error(string key, string text)
        {
            return new XElement(
                "response",
                new XAttribute("success", "false"),
                new XElement("messages", new XElement("message", new XAttribute("type", "ERROR"), new XAttribute("key", key), text)));
        }

        /// <summary>
        /// The response to a call without a valid ticket or log-in.
        /// </summary>
        public static XElement AuthenticationFailure()
        {
            return Error("error-authentication-failure", "The session ticket or log-in is not valid.");
        }

        /// <summary>
        /// Writes a boolean the way the XML API does.
        /// </summary>
        public static string Bool(bool value) => value ? "true" : "false";
    }
}
