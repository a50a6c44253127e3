using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// A base implementation for all Planning Element Providers.  Any <see cref="ReportElement"/> that represents a planning element (account, version, time, etc.) will
    /// be populated from a planning element provider.  All planning elements (<see cref="PlanningElement"/>) contain
    /// type information (<see cref="PlanningElementType"/>) that tell the UI how to create and validate filters
    /// for that element.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This may be refactored in the future.")]
    public abstract class PlanningElementProvider : ReportElementProviderAsync {
        /// <summary>
        /// This is the offset used in the uncategorized id rule described for
        /// GetUncategorizedElementId.
        /// </summary>
        private const int BaseRootUncatId = -2147483645;
        private readonly Lazy<HashSet<string>> reservedTypeNames;
        protected IPlanningDataProvider PlanningDataProvider { get; }
        protected IPlanningElementFactory ElementFactory { get; }

        public override int SortOrder { get; }

        /// <summary>
        /// Gets the name of the currency root element as defined by the planning model properties of the planning server.
        /// </summary>
        protected string RootElementName { get; }

        protected PlanningElementProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string rootElementName, int sortOrder)
            : base(null /* credential */, null /* connectionInfo*/) {
            this.PlanningDataProvider = provider;
            this.ElementFactory = elementFactory;
            this.RootElementName = rootElementName;
            this.SortOrder = sortOrder;
            // This is built on first use, not in the constructor, because ElementFactory may still
            // be unusable while a derived constructor is running.
            this.reservedTypeNames = new Lazy<HashSet<string>>(() => new HashSet<string>(this.ElementFactory.TypeFactory.BuiltInTypes.Select(t => t.Name)));
        }

        protected static ReportElementNode AppendChild(ReportElementNode parent, IReportElement<EntityIdentity> child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }

            return parent.AppendChild(child);
        }

        protected static ReportElementNode AppendChild(ReportElementNode parent, ReportElementNode child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }

            return parent.AppendChild(child);
        }

        protected static ReportElementNode AppendChild(ReportElementNode parent, ReportElementGroup child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }

            return parent.AppendChild(child);
        }

        /// <summary>
        /// Gets the secured dimensions for a data instance.
        /// </summary>
        /// <param name="dataInstance">The dataInstance parameter.</param>
        /// <param name="cancellationToken">The token used to cancel the request.</param>
        /// <returns>The secured dimensions of the data instance, or an empty set when its elements are not secured.</returns>
        protected async Task<IEnumerable<SecuredDimension>> GetSecuredDimensionsAsync(Instance<DataInstance> dataInstance, CancellationToken cancellationToken) {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            // Without element security no request is sent at all.
            if (!dataInstance.AreElementsSecured) {
                // The model does not have element security enabled, so we have no work to do here.
                // We will return an empty set.
                return Array.Empty<SecuredDimension>();
            }

            SecuredDimensionsRequest request = new SecuredDimensionsRequest();
            var response = await this.PlanningDataProvider.SubmitAsync(request, cancellationToken, cacheResponse: true).ConfigureAwait(false);

            // A null response or a null output gives an empty collection, so callers never get null here.
            return response?.Output?.SecuredDimensions ?? new Collection<SecuredDimension>();
        }

        /// <summary>
        /// Gets the uncategorized element id as the planning model understands it.
        /// </summary>
        /// <param name="typeId">This is a string representation of the type id for this uncategorized element.</param>
        /// <param name="uncategorizedDimensionId">This value comes from the ROOT_UNCATEGORIZED_ID property of the PMD files.</param>
        /// <returns>The uncategorized element id as the planning model understands it.</returns>
        /// <remarks>
        /// PMD propeties files are not always correctly updated when new new root ids are added.  This means that
        /// values can be negative and can be any valid negative 32bit integer.  This method converts the
        /// uncategorized dimension id passed into the correct uncategorized element id as h+1e models understand the value.  For models with
        /// incorrect value the correct uncategorized element for that type is -TYPE_ID - 2147483645.
        /// For other models the element id is -ROOT_UNCATEGORIZED_ID - 2147483645.
        /// </remarks>
        protected static string GetUncategorizedElementId(string typeId, string uncategorizedDimensionId) {
            int iTypeId = typeId.ParseAsInt();
            int iUncatId = uncategorizedDimensionId.ParseAsInt();

            // A positive value is taken as already correct and returned as the original string,
            // untouched.
            if (iUncatId > 0) {
                return uncategorizedDimensionId;
            }

            // This is the mismatched case. For example, with typeId 3 and uncat id -2147483642,
            // -2147483642 - (-2147483645) = 3, which equals the type id, so the answer is "0".
            if (iUncatId - BaseRootUncatId == iTypeId) {
                return "0";
            }

            // A value of int.MinValue would overflow in Math.Abs and throw.
            return Math.Abs(iUncatId).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Retrieves a unique but still display friendly type name based on the entity <paramref name="name"/>
        /// and <paramref name="type"/> specified.  In some cases, dimension or attribute entities may have the
        /// same display name as one of the built-in types (version, time, currency, etc.).  When that happens we
        /// need some other way to distinguish the type for the user, in this case unique and friendly names.
        /// </summary>
        /// <param name="name">The base name of the type to check for conflicts.</param>
        /// <param name="type">The type of the element (dimension, account attribute, level attribute, etc.).</param>
        /// <returns>Unique name that may or may not be the original name if it conflicts with known type names.</returns>
        protected string GetUniqueTypeName(string name, EntityType type) {
            // The check is case-sensitive because the HashSet uses the default comparer.
            if (!reservedTypeNames.Value.Contains(name)) {
                return name;
            }

            // Only Dimension gets the dimension format; every other entity type, including
            // non-attribute types, gets the attribute format.
            return (type == EntityType.Dimension) ?
                string.Format(CultureInfo.CurrentCulture, Strings.DimensionTypeName, name) :
                string.Format(CultureInfo.CurrentCulture, Strings.AttributeTypeName, name);
        }
        protected void ProcessMessages<TResult>(TResult result) where TResult : Response {
            if (result == null) {
                return;
            }

            foreach (Planning.Client.Message message in result.Messages) {
                // Messages is rebuilt with Append for each message, so earlier messages are kept
                // and the new ones go at the end.
                this.Messages = this.Messages.Append(new ResultMessage(message.Text, message.MessageType.ToResultMessageType()));
            }
        }
    }
}
