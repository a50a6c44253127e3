// Stands in for the maker's planning service: one <call method="..."> request as the planning
// client posts it, with the user and instance its credentials resolve to.
namespace PlanningService
{
    using System.Xml.Linq;

    /// <summary>
    /// A parsed XML API call.
    /// </summary>
    public sealed class ApiCall
    {
        /// <summary>
        /// Gets or sets the call element.
        /// </summary>
        public XElement Element { get; set; }

        /// <summary>
        /// Gets the method attribute.
        /// </summary>
        public string Method => (string)this.Element.Attribute("method");

        /// <summary>
        /// Gets or sets the user the credentials belong to.
        /// </summary>
        public ModelNode User { get; set; }

        /// <summary>
        /// Gets or sets the ticket the call was made with, if any.
        /// </summary>
        public string Ticket { get; set; }

        /// <summary>
        /// Gets or sets the instance the call works on.
        /// </summary>
        public ModelInstance Instance { get; set; }

        /// <summary>
        /// Gets or sets the model version the caller last saw (the credentials' versionId), if any.
        /// </summary>
        public string CallerModelVersion { get; set; }

        /// <summary>
        /// Gets or sets the address the server answers at, for the URLs it hands out.
        /// </summary>
        public string BaseAddress { get; set; }

        /// <summary>
        /// Gets a child element of the call, or null.
        /// </summary>
        public XElement Child(string name) => this.Element.Element(name);

        /// <summary>
        /// Gets an attribute of a child element of the call, or null.
        /// </summary>
        public string ChildAttribute(string child, string attribute) => (string)this.Element.Element(child)?.Attribute(attribute);
    }
}
