using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Support the fact that SetValues operations may only involve elements from a restricted/single set of types.
    /// Rather than rely on a general pre-calculation, this rule is based on only calculating types known at
    /// point of application.
    /// The rule may be applied in near-conjunction with other operations, where the list of known types will grow.
    /// While this needs to support asynchronous operation, it should not be asked concurrently within a single instance.
    /// </summary>
    public class SetValuesMultipleTypesRule : IBusinessRule
    {
        private readonly IReportElementResultProvider reportElementResultProvider;
        private readonly ICriteriaProvider criteriaProvider;
        private readonly Sheet sheet;
        private readonly DataInstance dataInstance;

        /// <summary>
        /// Initialize SetValuesMultipleTypesRule
        /// </summary>
        /// <param name="reportElementResultProvider">Instance of ReportElementResultProvider</param>
        /// <param name="criteriaProvider">Instance of CriteriaProvider</param>
        /// <param name="sheet">Instance of Sheet</param>
        /// <param name="dataInstance">Instance of DataInstance</param>
        public SetValuesMultipleTypesRule(IReportElementResultProvider reportElementResultProvider, ICriteriaProvider criteriaProvider, Sheet sheet, DataInstance dataInstance)
        {
            this.reportElementResultProvider = Throw.IfNull(reportElementResultProvider, nameof(reportElementResultProvider));
            this.criteriaProvider = Throw.IfNull(criteriaProvider, nameof(criteriaProvider));
            this.sheet = Throw.IfNull(sheet, nameof(sheet));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));
        }

        /// <summary>
        /// Check IsValid
        /// </summary>
        /// <returns>Returns RuleResult</returns>
        public RuleResult IsValid()
        {
            // This blocks synchronously on the async scan. The summary states that one instance
            // must not be asked concurrently.
            return GetResult().GetAwaiter().GetResult();
        }

        private async Task<RuleResult> GetResult()
        {
            // Every restricted type starts with no identity recorded. Types outside this list are
            // never limited.
            var typesToLimit = reportElementResultProvider.SetValuesRestrictMultipleTypes.ToDictionary(t => t, _ => (ReportElementIdentity)null);

            await foreach (var part in criteriaProvider.CombinedPropertiesAsync(sheet))
            {
                foreach (var elementIdentity in part.Properties.Criteria.GetElementIdentities(this.dataInstance))
                {
                    if (typesToLimit.TryGetValue(elementIdentity.ElementType, out var existingIdentity))
                    {
                        // The first identity seen for a type is recorded. A later, different
                        // identity of the same type fails at once, and repeats of the same one
                        // pass.
                        if (existingIdentity == null)
                        {
                            typesToLimit[elementIdentity.ElementType] = elementIdentity;
                        }
                        else if (elementIdentity != existingIdentity)
                        {
                             // This returns on the first conflict, so the remaining parts are not
                             // enumerated.
                             return new RuleResult()
                             {
                                 IsValid = false,
                                 ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SetValuesMultipleElementsError, elementIdentity.ElementType.Name)
                             };
                        }
                    }
                }
            }

            return new RuleResult()
            {
                IsValid = true
            };
        }
    }
}
