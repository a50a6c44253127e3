namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Base of the responses of grid operations, whose result is JSON carried in the feeder
    /// element of the response's sheet.
    /// </summary>
    /// <typeparam name="T">The type of one result</typeparam>
    public abstract class GridOperationResponse<T>
    {
        /// <summary>
        /// Gets the results of the operation.
        /// </summary>
        public abstract IEnumerable<T> Results { get; protected set; }

        /// <summary>
        /// Returns the text of response/output/Sheet/feeder; an empty JSON object when the
        /// response has none.
        /// </summary>
        protected static string GetFeederJsonFromResponse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(xml));
            }

            XElement feeder = XElement.Parse(xml).Element(XmlResponse.OutputElementName)?.Element(PlanningSheet.RootElementName)?.Element(PlanningSheet.FeederElementName);
            return string.IsNullOrEmpty(feeder?.Value) ? "{}" : feeder.Value;
        }
    }
}
