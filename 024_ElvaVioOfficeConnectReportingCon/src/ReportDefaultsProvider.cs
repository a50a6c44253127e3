#region

using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Controller {
    public class ReportDefaultsProvider {
        #region constructor & fields

        /// <summary>
        ///     Helper used to build and update the <see cref="ReportCriteria" />.
        /// </summary>
        private readonly CriteriaHelper helper;

        /// <summary>
        ///     The <see cref="ReportDocumentDefinition" /> of the report.
        /// </summary>
        private readonly ReportDocumentDefinition reportDocumentDefinition;

        /// <summary>
        ///     Context providing the defaults, options and report date.
        /// </summary>
        private readonly ReportContext reportContext;

        public ReportDefaultsProvider(CriteriaHelper helper, ReportDocumentDefinition reportDocumentDefinition, ReportContext context) {
            this.helper = Throw.IfNull(helper, nameof(helper));
            this.reportDocumentDefinition = Throw.IfNull(reportDocumentDefinition, nameof(reportDocumentDefinition));
            this.reportContext = Throw.IfNull(context, nameof(context));

            // A report date still at its default value counts as unset and is taken from the
            // document definition; a date set on the context beforehand wins.
            if (reportContext.ReportDate.Equals(DateTime.MinValue)) {
                reportContext.ReportDate = reportDocumentDefinition.ReportDate;
            }

            // Both criteria are built on first access, after the report date above is settled, and
            // each is built at most once per provider.
            this.userDefault = new Lazy<ReportCriteria>(LoadUserDefaultCriteria);
            this.bookDefault = new Lazy<ReportCriteria>(LoadBookCriteria);
        }
        #endregion

        #region default criteria

        /// <summary>
        ///     The user default built from the context defaults.
        /// </summary>
        /// <remarks>
        ///     Handles lazy initialization of <c>userDefault</c>
        /// </remarks>
        public ReportCriteria UserDefaultCriteria => userDefault.Value;

        /// <summary>
        /// Cached user default from the <see cref="ReportDefaultsProvider"/>.
        /// </summary>
        private readonly Lazy<ReportCriteria> userDefault;

        /// <summary>
        ///     The criteria from the <see cref="ReportDocumentDefinition" />.
        /// </summary>
        /// <remarks>
        ///     Handles lazy initialization of <c>bookDefault</c>
        /// </remarks>
        public ReportCriteria BookCriteria => bookDefault.Value;

        /// <summary>
        /// Cached <see cref="ReportCriteria" /> from the <see cref="ReportDefaultsProvider" /> for the <see cref="ReportDocumentDefinition" />.
        /// </summary>
        private readonly Lazy<ReportCriteria> bookDefault;

        private ReportCriteria LoadUserDefaultCriteria() {
            // With no defaults there is no user default; callers receive null rather than an empty
            // criteria.
            if (helper == null || !this.reportContext.Defaults.Any()) {
                return null;
            }

            var result = new ReportCriteria();
            var set = result.AddElementSet(helper.DataInstance);

            foreach (var reportElementIdentity in reportContext.Defaults) {
                set.AddElementIdentity(reportElementIdentity);
            }

            // Suppress organization hierarchy currency injection so the user default matches the book currency.
            var options = (reportContext.CriteriaProviderOptions & CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection) == 0
                ? reportContext.CriteriaProviderOptions | CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection
                : reportContext.CriteriaProviderOptions;

            return helper.UpdateCriteria(result, options);
        }

        private ReportCriteria LoadBookCriteria() {
            var criteria = this.reportDocumentDefinition.Criteria;

            if (reportDocumentDefinition.IsCriteriaEnabled && (criteria != null)) {
                // If the helper returns null, the saved criteria are used as they stand.
                var result = helper?.UpdateFilteredCriteria(criteria);

                return result ?? criteria;
            }

            // Null is returned when criteria are disabled in the document or none are saved.
            return null;
        }
        #endregion
    }
}
