using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides report element result from <see cref="IInstanceDataAccess" /> or <see cref="IInstanceElementsProvider" />.
    /// </summary>
    public class ReportElementResultProvider : IReportElementResultProvider
    {
        /// <summary>
        /// Created lazily so the element metadata is fetched at most once, on first use of any
        /// member, and not at construction; Lazy's default mode is thread-safe, so concurrent first
        /// reads share one fetch.
        /// </summary>
        private readonly Lazy<ReportElementResult> elementResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementResultProvider"/> class using <paramref name="session"/>.
        /// </summary>
        /// <param name="session">The <see cref="DataSession"/> that provides <see cref="ReportElementResult"/>.</param>
        public ReportElementResultProvider(DataSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // The session is captured by the lambda, so it must stay usable until the first member
            // is read; GetElements runs then, not here.
            this.elementResults = new Lazy<ReportElementResult>(
                () => session.GetElements(GetElementsOption.Basic));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementResultProvider"/> class using <paramref name="elementResult"/>.
        /// </summary>
        /// <param name="elementResult">The <see cref="ReportElementResult"/> object.</param>
        public ReportElementResultProvider(ReportElementResult elementResult)
        {
            if (elementResult is null)
            {
                throw new ArgumentNullException(nameof(elementResult));
            }

            // An already-built result is wrapped so every constructor feeds the same lazy path and
            // members need no separate null handling.
            this.elementResults = new Lazy<ReportElementResult>(() => elementResult);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementResultProvider"/> class using <paramref name="dataAccess"/>.
        /// </summary>
        /// <param name="dataAccess">The <see cref="IInstanceDataAccess"/> object that provides <see cref="ReportElementResult"/>.</param>
        public ReportElementResultProvider(IInstanceDataAccess dataAccess)
        {
            // No null check here, so a null dataAccess fails only when a member is first read, not
            // at construction.
            this.elementResults = new Lazy<ReportElementResult>(() => dataAccess.GetElements());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementResultProvider"/> class using <paramref name="dataInstance" />.
        /// </summary>
        /// <param name="dataInstance">The <see cref="DataInstance"/> object.</param>
        /// <param name="instanceElementsProvider">The <see cref="IInstanceElementsProvider"/> object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataInstance"/>, or <paramref name="instanceElementsProvider"/> is <see langword="null"/>.</exception>
        public ReportElementResultProvider(DataInstance dataInstance, IInstanceElementsProvider instanceElementsProvider)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(instanceElementsProvider, nameof(instanceElementsProvider));

            // Both arguments are captured and used only on first access; the checks above make
            // sure that later call cannot start from a null.
            this.elementResults = new Lazy<ReportElementResult>(
                () => instanceElementsProvider.GetElements(dataInstance));
        }

        /// <inheritdoc />
        public IEnumerable<ReportElement> Defaults =>
            this.elementResults.Value?.Defaults ?? Enumerable.Empty<ReportElement>();

        /// <inheritdoc />
        public IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets =>
            this.elementResults.Value?.RequiredElementTypeSets ?? Enumerable.Empty<RequiredElementTypeSet>();

        /// <inheritdoc />
        public IEnumerable<ReportElement> RestrictedRootElements =>
            this.elementResults.Value?.RestrictedRootElements ?? Enumerable.Empty<ReportElement>();

        /// <inheritdoc />
        public IEnumerable<ReportElementType> RestrictedTypes =>
            this.elementResults.Value?.RestrictedTypes ?? Enumerable.Empty<ReportElementType>();

        /// <inheritdoc />
        public IHierarchyResult HierarchyResult => this.elementResults.Value?.HierarchyResult;

        /// <inheritdoc />
        public IEnumerable<ReportElementType> SetValuesRestrictMultipleTypes =>
            this.elementResults.Value?.SetValuesRestrictMultipleTypes;

        /// <inheritdoc />
        public ReportElementNode GetNode(EntityIdentity identity) => this.elementResults.Value?.GetElementNode(identity);

        /// <inheritdoc />
        public ReportElementType GetElementType(Identity identity)
        {
            // A non-entity identity cannot carry an element type, so it yields null rather than an
            // error.
            if (!(identity is EntityIdentity elementIdentity))
            {
                return null;
            }

            // A null element result is treated like an empty one, and the lookup returns null.
            return this.elementResults.Value?.GetElementType(elementIdentity);
        }

        /// <inheritdoc />
        public ReportElementType GetResolvedElementType(ReportElementType type) => this.elementResults.Value?.GetResolvedElementType(type);

        /// <inheritdoc />
        public IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType) =>
            this.elementResults.Value?.GetRestrictedElements(elementType) ?? Enumerable.Empty<ReportElement>();

        /// <inheritdoc />
        public IEnumerable<ReportElement> GetRootRestrictedElements(ReportElementType elementType) =>
            this.elementResults.Value?.GetRootRestrictedElements(elementType) ?? Enumerable.Empty<ReportElement>();

        /// <inheritdoc />
        public bool IsFilterOnlyElement(ReportElementIdentity elementIdentity) =>
            this.elementResults.Value?.IsFilterOnlyElement(elementIdentity) ?? false;

        /// <inheritdoc />
        public bool IsTypeRestricted(ReportElementType elementType) => this.elementResults.Value?.IsTypeRestricted(elementType) ?? false;

        /// <inheritdoc />
        public IReportElementAccess ReportElementAccess => new ReportElementAccess(this.elementResults.Value);
    }
}
