/*
 * Turns a SetValuesRequest into a planning WriteRequest, submits it through the data provider and
 * converts the WriteResponse into a SetValuesResult. GetWriteRequest must run before GetResult,
 * because it stores the element map that GetResult and GetElements use. That map turns the error
 * coordinates in the response back into the report elements of the request. Both the request and
 * the response are passed to DebugHelper.SerializeJson.
 */
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.Hypercube;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.DataAccess;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class SetValuesRequestProcessor
    {
        private const string DebugOutputSubdirectory = "SetValues";

        private readonly IPlanningDataProvider dataProvider;

        private readonly SetValuesRequest request;
        private readonly AdapterSettings adapterSettings;

        /// <summary>
        /// Set by GetWriteRequest; for each dimension it maps an element index back to the report
        /// element of the request. It stays null until a write request has been built.
        /// </summary>
        private ReportElementIdentity[][] requestElements;

        #region Constructors

        public SetValuesRequestProcessor(IPlanningDataProvider dataProvider, SetValuesRequest request, AdapterSettings adapterSettings)
        {
            this.dataProvider = Throw.IfNull(dataProvider, "dataProvider");
            this.request = Throw.IfNull(request, "request");
            this.adapterSettings = Throw.IfNull(adapterSettings, "adapterSettings");
        }

        #endregion

        public async Task<SetValuesResult> ProcessRequest(CancellationToken cancellationToken)
        {
            var writeRequest = GetWriteRequest();
            string guid = Guid.NewGuid().ToStringShort();
            // The same short guid is passed for the request and the response dumps, so the two can
            // be paired.
            DebugHelper.SerializeJson(guid, writeRequest, DebugOutputSubdirectory, adapterSettings);
            var response = await this.dataProvider.SubmitAsync(writeRequest, cancellationToken).ConfigureAwait(false);
            DebugHelper.SerializeJson(guid, response, DebugOutputSubdirectory, adapterSettings);
            return GetResult(response);
        }

        private WriteRequest GetWriteRequest()
        {
            // Cleared first, so that if building fails partway, a later GetResult throws instead
            // of reading a map from an earlier request.
            requestElements = null;
            var coordinateSetData = new CoordinateSetData<object>(request.Values.Select(c => new CoordinateElements<object>(c.Elements, c.Value)));
            if (coordinateSetData.CoordinatesData.Count == 0)
            {
                throw new InvalidOperationException("The request is expected to have values associated with dimensions.");
            }

            var coords = new Collection<CoordinateValue>(new List<CoordinateValue>(coordinateSetData.CoordinatesData.Count));
            foreach (var coordinateData in coordinateSetData.CoordinatesData)
            {
                var indexedCoord = new IndexedCoordinate(new List<int>(coordinateData.ElementCount));
                // One index per dimension set, in dimension order, so position i of the coordinate
                // lines up with requestElements[i].
                for (int i = 0; i < coordinateSetData.DimensionSets.Count; ++i)
                {
                    indexedCoord.Add(coordinateData.GetElementIndex(i));
                }
                // Values go out as invariant-culture strings, so 1.5 becomes "1.5" under any
                // current culture; a null value stays null.
                coords.Add(new CoordinateValue(indexedCoord, coordinateData.Coordinate == null ? null : Convert.ToString(coordinateData.Coordinate, CultureInfo.InvariantCulture)));
            }

            requestElements = coordinateSetData.GetElementsMap();
            return new WriteRequest(coordinateSetData.DimensionSets, coords);
        }

        private SetValuesResult GetResult(WriteResponse response)
        {
            if (requestElements == null)
            {
                throw new InvalidOperationException("The request wasn't processed as expected.");
            }

            SetValuesResultBuilder builder = new SetValuesResultBuilder();
            if (!response.Success)
            {
                builder.SetRequestFailed();
            }

            // A failed response with no error detail gives only the failed flag, with no messages.
            if (response.Error == null)
            {
                return builder.Result;
            }

            builder.AddMessage(ResultMessageType.Error, response.Error.Message);
            // Each error is reported once per coordinate it lists, with the coordinate translated
            // back into report elements.
            foreach (var error in response.Error.Errors)
            {
                foreach (var coord in error.Details.Coordinates)
                {
                    builder.AddCoordinateMessage(GetElements(coord), ResultMessageType.Error, error.Message);
                }
            }

            return builder.Result;
        }

        private IEnumerable<ReportElementIdentity> GetElements(IndexedCoordinate coord)
        {
            for (int i = 0; i < coord.Count; ++i)
            {
                var elementIndex = coord[i];
                // An index of -1 adds no element for that dimension. For example, coordinate [2,
                // -1, 0] yields requestElements[0][2] and requestElements[2][0].
                if (elementIndex != -1)
                {
                    yield return requestElements[i][elementIndex];
                }
            }
        }
    }
}
