using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

using Norlelix.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ElementLabelDefinitionResolver : ILabelDefinitionResolver
    {
        private readonly ICriteriaProvider criteriaProvider;
        private readonly IReportElementResultProvider elementsProvider;
        private readonly DataSession session;
        private readonly DateTime reportDate;
        private readonly ReportPart[] parts;
        private readonly Sheet sheet;

        public ElementLabelDefinitionResolver(ICriteriaProvider criteriaProvider, IReportElementResultProvider elementsProvider, DataSession session, DateTime reportDate, Sheet sheet, params ReportPart[] parts)
        {
            this.criteriaProvider = criteriaProvider ?? throw new ArgumentNullException(nameof(criteriaProvider));
            this.elementsProvider = elementsProvider ?? throw new ArgumentNullException(nameof(elementsProvider));
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.reportDate = reportDate;
            this.parts = parts;
        }

        public ResolvedLabelDefinitionResult Resolve(IEnumerable<LabelDefinition> labelDefinitions)
        {
            // The hash set drops duplicate definitions, so each distinct label gets one result;
            // any definition that is not an element label is ignored.
            var distinctLabelDefinitions = new HashSet<ReportElementLabelDefinition>(
                labelDefinitions.OfType<ReportElementLabelDefinition>());
            var labelResults = distinctLabelDefinitions.Select(l => new ElementLabelResult { LabelDefinition = l })
                .ToList();

            // Sources are tried from most to least specific: report parts, then sheet, then book,
            // then user defaults. A label resolved at one level is skipped at every later level.
            ResolveElementLabels(
                labelResults,
                from n in parts
                where n != null
                select this.criteriaProvider.GetCoordinateProperties(this.sheet, n.Location)?.Criteria);

            ResolveElementLabels(labelResults, new[] { this.criteriaProvider.GetSheetCriteria(this.sheet) });

            ResolveElementLabels(labelResults, new[] { this.criteriaProvider.BookCriteria });

            var userDefaultCriteria = this.criteriaProvider.GetUserDefaultCriteriaWithRestrictedTypeElements(this.elementsProvider);

            ResolveElementLabels(labelResults, new[] { userDefaultCriteria });

            var resolvedLabelDefinitionResult = new ResolvedLabelDefinitionResult();
            foreach (var labelResult in labelResults)
            {
                resolvedLabelDefinitionResult.AddLabelDefinitionValue(
                    labelResult.LabelDefinition, 
                    string.Join(Properties.Resources.LabelValueSeparator, labelResult.Values ?? Enumerable.Empty<string>()));
            }

            return resolvedLabelDefinitionResult;
        }

        /// <summary>
        /// Gets in a sequence of property objects and a sequence of criteria objects, the elements in each criteria object
        /// are used to get label values. Once a label value is found, the label is then removed from the sequence of label definitions.
        /// </summary>
        /// <param name="labelResults">A sequence of label results.</param>
        /// <param name="reportCriteria">A sequence of criteria.</param>
        private void ResolveElementLabels(IEnumerable<ElementLabelResult> labelResults, IEnumerable<ReportCriteria> reportCriteria)
        {
            // Within one level, every criteria set in the sequence adds to the same result. A
            // label is marked resolved only after the whole level has been processed, so values
            // from several parts can combine.
            foreach (var result in labelResults)
            {
                if (result.IsResolved)
                {
                    continue;
                }

                foreach (var criteria in reportCriteria)
                {
                    var elementIdentities = criteria?.GetElementIdentities(this.session.DataInstance);
                    if (elementIdentities.IsNullOrEmpty())
                    {
                        continue;
                    }

                    bool IdentityMatchLabel(ReportElementIdentity identity)
                    {
                        // If identity refers to the same element type, make sure we grab the label from this element.
                        if (identity.ElementType.Equals(
                            this.elementsProvider.GetElementType(result.LabelDefinition.ElementTypeId)))
                        {
                            return true;
                        }

                        // If identity is a wrapped id whose inner id refers to the same element type, make sure we grab the label
                        // from this element.
                        if (identity.ElementType is WrappedReportElementType wrappedType)
                        {
                            // A wrapped element type matches when the type it wraps has the
                            // label's element type id, so labels also resolve through wrapped
                            // identities.
                            return wrappedType.WrappedTypeId.Equals(result.LabelDefinition.ElementTypeId);
                        }

                        return false;
                    };

                    var identities = elementIdentities.Where(IdentityMatchLabel);

                    // Resolve any calendar.
                    var calendarIdentities = identities.OfType<CalendarElementIdentity>();
                    if (calendarIdentities.Any())
                    {
                        var calendars = CalendarElementResolver.ResolveCalendarIdentities(
                            this.session.CalendarManager,
                            calendarIdentities,
                            this.reportDate);
                        // If no calendar can be resolved for the report date, the unresolved
                        // identities are labelled instead, so AddElementsToResult can still try
                        // the calendar manager on each one.
                        var elementsToLabel = !calendars.Any() ?
                            identities :
                            calendars;
                        AddElementsToResult(elementsToLabel, result);
                    }
                    else
                    {
                        // Just add the identities
                        AddElementsToResult(identities, result);
                    }
                }
            }
        }

        private void AddElementsToResult(IEnumerable<ReportElementIdentity> reportElementIdentities, ElementLabelResult result)
        {
            foreach (var identity in reportElementIdentities)
            {
                // An identity whose node is missing, or whose value is not a ReportElement, falls
                // through to the calendar lookup below.
                var element = this.elementsProvider.GetNode(identity)?.Value as ReportElement;

                if (element == null)
                {
                    // Try to see if it is a calendar element
                    if (identity is CalendarElementIdentity calendarIdentity)
                    {
                        // If it is a calenar, try to get the current value of the calendar id.
                        element = this.session.CalendarManager.GetElement(calendarIdentity, this.reportDate);
                    }
                }

                if (element != null)
                {
                    result.Values.Add(element.GetLabelValue(result.LabelDefinition.Id));
                }

                // The label counts as resolved as soon as a matching identity is seen, even when
                // no element or label value was found. This stops lower-priority levels from
                // filling it.
                if (!result.IsResolved)
                {
                    result.IsResolved = true;
                }
            }
        }

        /// <summary>
        /// Represents a label definition with appropriate result.
        /// </summary>
        private class ElementLabelResult
        {
            public ReportElementLabelDefinition LabelDefinition { get; set; }
            public bool IsResolved { get; set; }
            /// <summary>
            /// Values starts empty and is never replaced, so the null fallback in Resolve is not
            /// reached for these results.
            /// </summary>
            public List<string> Values { get; } = new List<string>();
        }
    }
}
