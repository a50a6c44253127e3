/*
 * Collects the shape of a report query before it runs: axes of coordinates, standalone
 * coordinates, global default elements and filters. The request identity and restricted types live
 * in a RequestProperties object. Callers build the request through the Add methods, which validate
 * input and append in call order, while the getters return read-only views. The three optional
 * lists are created only on first use. The order of AddDefault calls matters, because a restricted
 * default is skipped when its type already has an unrestricted default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ReportRequest : Request
    {
        /// <summary>
        /// Gets a fresh correlation id and no name, so a request made this way shares its
        /// correlation with no other request.
        /// </summary>
        public ReportRequest()
            : this(Guid.NewGuid(), null)
        {
        }

        private readonly List<ReportAxis> axes = new List<ReportAxis>();
        /// <summary>
        /// These lists are created only when an Add call reads Value; the getters test
        /// IsValueCreated first, so reading them never allocates a list and an untouched one reads
        /// as empty.
        /// </summary>
        private readonly Lazy<List<ReportCoordinate>> singleCoordinates = new Lazy<List<ReportCoordinate>>();
        private readonly Lazy<List<ReportElementIdentity>> defaultElements = new Lazy<List<ReportElementIdentity>>();
        private readonly Lazy<List<ReportElementIdentity>> filterElements = new Lazy<List<ReportElementIdentity>>();

        /// <summary>
        /// Holds the element types of the unrestricted defaults added so far; restricted defaults
        /// check this set but never add to it.
        /// </summary>
        private readonly HashSet<ReportElementType> defaultTypes = new HashSet<ReportElementType>();
        public ReportRequest(Guid correlationId, string name)
        {
            this.RequestProperties = new RequestProperties(correlationId, name);
        }

        /// <summary>
        /// Read through RequestProperties, so replacing that property also changes the id.
        /// </summary>
        public Guid Id
        {
            get { return this.RequestProperties.RequestId; }
        }

        public ElvaVio.Common.Identity ElementsVersion { get; set; }
        public RequestProperties RequestProperties { get; set; }

        public bool ExcludeDefaultsInResult { get; set; }

        public IEnumerable<ReportAxis> Axes
        {
            get { return this.axes.AsReadOnly(); }
        }

        public IEnumerable<ReportCoordinate> SingleCoordinates
        {
            get { return this.singleCoordinates.IsValueCreated ? this.singleCoordinates.Value.AsReadOnly() : Enumerable.Empty<ReportCoordinate>(); }
        }

        public IEnumerable<ReportElementIdentity> GlobalDefaults
        {
            get { return this.defaultElements.IsValueCreated ? this.defaultElements.Value.AsReadOnly() : Enumerable.Empty<ReportElementIdentity>(); }
        }

        public IEnumerable<ReportElementIdentity> Filters
        {
            get { return this.filterElements.IsValueCreated ? this.filterElements.Value.AsReadOnly() : Enumerable.Empty<ReportElementIdentity>(); }
        }

        /// <summary>
        /// Existing ids are not checked, so several axes can share one; the parameterless overload
        /// always uses 0.
        /// </summary>
        public ReportAxis AddAxis(int id)
        {
            var axis = new ReportAxis(id);
            this.axes.Add(axis);
            return axis;
        }

        public ReportAxis AddAxis()
        {
            return this.AddAxis(0);
        }

        public void SetRestrictedTypes(IEnumerable<ReportElementType> elementTypes)
        {
            if (elementTypes == null) throw new ArgumentNullException("elementTypes");

            // Distinct is deferred, so the stored sequence re-reads elementTypes on each
            // enumeration and shows later changes to that collection.
            this.RequestProperties.SetRestrictedTypes(elementTypes.Distinct());
        }

        public ReportAxis AddAxis(IEnumerable<ReportCoordinate> coordinates)
        {
            if (coordinates.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "coordinates");

            var axis = this.AddAxis();
            axis.AddCoordinates(coordinates);
            return axis;
        }

        public ReportAxis AddAxis(params ReportCoordinate[] coordinates)
        {
            if (coordinates.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "coordinates");

            // AsEnumerable selects the IEnumerable overload; passing the array directly would bind
            // to this params overload again and recurse.
            return this.AddAxis(coordinates.AsEnumerable());
        }

        public ReportCoordinate AddSingleCoordinate(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "elementIdentities");

            var coordinate = new ReportCoordinate(elementIdentities);
            this.singleCoordinates.Value.Add(coordinate);
            return coordinate;
        }

        public void AddDefault(ReportElementIdentity elementIdentity)
        {
            this.AddDefault(elementIdentity, false);
        }

        public void AddDefault(ReportElementIdentity elementIdentity, bool isRestrictedDefault)
        {
            if (elementIdentity == null) throw new ArgumentNullException("elementIdentity");

            // An unrestricted default is always kept and marks its type. A restricted one is kept
            // only if no unrestricted default of its type came earlier. For one type,
            // AddDefault(a) followed by AddDefault(b, true) keeps only a, while the reverse order
            // keeps both.
            if (!isRestrictedDefault)
            {
                this.defaultElements.Value.Add(elementIdentity);
                this.defaultTypes.Add(elementIdentity.ElementType);
            }
            else if (!this.defaultTypes.Contains(elementIdentity.ElementType))
                this.defaultElements.Value.Add(elementIdentity);
        }

        public void AddFilter(ReportElementIdentity elementIdentity)
        {
            if (elementIdentity == null) throw new ArgumentNullException("elementIdentity");

            this.filterElements.Value.Add(elementIdentity);
        }
    }
}
