/*
 * Holds generated amounts keyed by report element criteria and answers value queries by summing
 * them. GetValue sorts the requested elements into account, calendar and scenario groups. It
 * widens each calendar element to its leaf descendants through the element result given at
 * construction. It then looks up one stored amount for each account, calendar and scenario
 * combination and adds them. Add must have stored an entry for every combination a query can
 * produce, or GetValue throws. Save writes the same dictionary out as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    internal sealed class GeneratedValueData
    {
        /// <summary>
        /// Supplies the calendar hierarchy used to replace parent calendar nodes by their leaves.
        /// </summary>
        private readonly ReportElementResult elementResult;
        private readonly Dictionary<ReportElementCriteria, GeneratedValue> data = new Dictionary<ReportElementCriteria, GeneratedValue>();

        public GeneratedValueData(ReportElementResult elementResult)
        {
            this.elementResult = elementResult;
        }

        public void Add(ReportElementCriteria criteria, GeneratedValue value)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria");
            }
            // Dictionary.Add throws if an equal criteria key is already stored, so each
            // combination can be added only once.
            this.data.Add(criteria, value);
        }

        public GeneratedValue GetValue(IEnumerable<ReportElementIdentity> elements)
        {
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "elements");
            }
            // Elements of any other type fall into none of the three groups and are ignored.
            var accounts = elements.Where(e => e.ElementType.Equals(GeneratedAccountProvider.AccountElementType));
            var calendarElements = elements.Where(e => e.ElementType.Equals(GeneratedCalendarProvider.CalendarElementType));
            var scenarios = elements.Where(e => e.ElementType.Equals(GeneratedScenarioProvider.ScenarioElementType));

            calendarElements = this.UpdateCalendarElements(calendarElements);

            var data = new IEnumerable<ReportElementIdentity>[] { accounts, calendarElements, scenarios }.CartesianProduct();
            // When the product gives no combination, an invalid value with no amount is returned
            // instead of zero.
            if (!data.Any())
            {
                var value = new GeneratedValue(null);
                value.IsInvalid = true;
                return value;
            }

            decimal result = 0;
            foreach (var criteria in data)
            {
                GeneratedValue val = null;
                // A fresh criteria object is built per combination, so stored entries match only
                // if ReportElementCriteria compares by content.
                if (!this.data.TryGetValue(new ReportElementCriteria(criteria), out val))
                {
                    throw new InvalidOperationException("Unable to find value for a set of criteria.");
                }
                // Entries without an amount add nothing, so a combination with no stored amount
                // counts as zero.
                if (val.HasValue)
                {
                    result += val.Value;
                }
            }
            return new GeneratedValue(result);
        }

        /// <summary>
        /// Replaces each calendar element that has children with its childless descendants and
        /// keeps leaf elements as they are. For example, a year whose months have no children
        /// becomes those months, so GetValue sums month entries.
        /// </summary>
        private IEnumerable<ReportElementIdentity> UpdateCalendarElements(IEnumerable<ReportElementIdentity> calendarCriteria)
        {
            if (calendarCriteria == null)
            {
                throw new ArgumentNullException("calendarCriteria");
            }

            var childNodes = new List<ReportElementNode>();
            foreach (var calendarCriterion in calendarCriteria)
            {
                ReportElementNode calendarElementNode;
                this.elementResult.TryGetElementNode(calendarCriterion, out calendarElementNode);

                if (calendarElementNode.HasChildren == true)
                {
                    childNodes.AddRange(calendarElementNode.Descendants.Where(d => !d.HasChildren));
                }
                else
                {
                    childNodes.Add(calendarElementNode);
                }
            }
            // With no input elements the list stays empty and the original sequence is returned
            // unchanged.
            if (childNodes.Count > 0)
            {
                calendarCriteria = childNodes.Select(cn => cn.Value.Id).Cast<ReportElementIdentity>();
            }
            return calendarCriteria;
        }

        public void Save(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            }

            var doc = new System.Xml.Linq.XDocument();
            doc.Add(
                new System.Xml.Linq.XElement("valueData",
                    from d in this.data
                    select new System.Xml.Linq.XElement("value",
                        new System.Xml.Linq.XElement("criteria", d.Key.Serialize()),
                        new System.Xml.Linq.XElement("amount", d.Value.HasValue ? d.Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "none"))));
            doc.Save(filePath);
        }
    }
}
