/*
 * Creates the three kinds of label definition resolvers, one each for system, instance and element
 * labels. Every method only forwards its arguments to the matching resolver's constructor, so
 * callers work through ILabelDefinitionResolver without knowing the concrete types.
 */
using System;
using System.Globalization;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class LabelDefinitionResolverFactory : ILabelDefinitionResolverFactory
    {
        public ILabelDefinitionResolver CreateSystemLabelDefinitionResolver(WorkbookRuntimeInfo workbookRuntimeInfo, DateTime reportDate, Rounding rounding, DateTime lastRefreshDate, DateTimeFormatInfo dateTimeFormatInfo)
        {
            return new SystemLabelDefinitionResolver(workbookRuntimeInfo, reportDate, rounding, lastRefreshDate, dateTimeFormatInfo);
        }

        public ILabelDefinitionResolver CreateInstanceLabelDefinitionResolver(DataSession session)
        {
            return new InstanceLabelDefinitionResolver((session));
        }

        /// <summary>
        /// As a params array, parts may be omitted; callers that pass none hand the resolver an
        /// empty array rather than null.
        /// </summary>
        public ILabelDefinitionResolver CreateElementLabelDefinitionResolver(ICriteriaProvider criteriaProvider, IReportElementResultProvider elementsProvider, DataSession session, DateTime reportDate, Sheet sheet, params ReportPart[] parts)
        {
            return new ElementLabelDefinitionResolver(criteriaProvider, elementsProvider, session, reportDate, sheet, parts);
        }
    }
}
