/*
 * Holds the editable state of a cube view: one horizontal axis dimension, an ordered list of
 * vertical dimensions, and a map from dimension id strings to selected member ids. The state is
 * built from a CubeDimensions or from JSON and is changed in place by the add, remove, move, swap
 * and clear methods. CreateViewStateCubeDimensions turns it back into CubeDimensions, and ToXml
 * serializes that into a ViewState fragment. GetClientUploadDataXml wraps the fragment with a
 * working-plan element and rows supplied by the caller, using the sheet's cube metadata model to
 * resolve the level. Dictionary keys are integer ids written with the invariant culture and read
 * back through ParsingHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client.ExcelPlanning;
using Newtonsoft.Json;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class CubeViewStateWrapper
    {
        public const string SerializationKey = "CubeViewState_KEY_V1";
        /// <summary>
        /// Backing list for the vertical axis. It is a List so the methods below can insert, remove
        /// and replace by index, while the public property exposes it only as IEnumerable. Clear
        /// swaps in a new list instead of emptying this one.
        /// </summary>
        private List<string> yAxisDimensions;

        public bool ShouldResetToDefault { get; set; }

        [JsonProperty("xAxisDimension")]
        public string HorizontalAxisDimension { get; set; }

        [JsonProperty("yAxisDimensions")]
        public IEnumerable<string> VerticalAxisDimensions => yAxisDimensions;

        /// <summary>
        /// Keys are dimension ids written as invariant-culture integer strings, and values are the
        /// selected member ids. The property has no setter, so only the constructors assign the
        /// dictionary.
        /// </summary>
        [JsonProperty("selectedDimensionMembers")]
        public Dictionary<string, string> SelectedMembers { get; }

        /// <summary>
        /// Reads and writes the entry stored under key "-3". A missing entry reads as an empty
        /// string, and the setter adds the entry or overwrites it.
        /// </summary>
        public string TimeSelection
        {
            get
            {
                return SelectedMembers.TryGetValue("-3", out string result) ? result : string.Empty;
            }
            set
            {
                SelectedMembers["-3"] = value;
            }
        }

        /// <summary>
        /// Used by Json.NET. The axes go through the CubeDimensions overload, and the member map
        /// built there is then replaced by the deserialized dictionary. SelectedMembers is
        /// therefore null when the JSON has no selectedDimensionMembers.
        /// </summary>
        [JsonConstructor]
        public CubeViewStateWrapper(
            string xAxisDimension,
            IEnumerable<string> yAxisDimensions,
            [SuppressMessage(
                "Microsoft.Reliability",
                "CA2000:Dispose objects before losing scope",
                Justification = "Collections cannot be disposed.")]Dictionary<string, string> selectedDimensionMembers) : this(new CubeDimensions(xAxisDimension, yAxisDimensions))
        {
            SelectedMembers = selectedDimensionMembers;
        }

        public CubeViewStateWrapper(CubeDimensions cubeDimensions)
        {
            if (cubeDimensions == null)
            {
                throw new ArgumentNullException(nameof(cubeDimensions));
            }

            HorizontalAxisDimension = cubeDimensions.HorizontalDimensionId;
            this.yAxisDimensions = cubeDimensions.VerticalDimensionIds.ToList();
            // ToDictionary throws ArgumentException if two dimensions share an id. The invariant
            // culture makes the key format independent of the user's locale.
            SelectedMembers = cubeDimensions.Dimensions.ToDictionary(
                d => d.Id.ToString(CultureInfo.InvariantCulture),
                d => d.SelectedValueId);
        }

        /// <summary>
        /// Empties the state but keeps the same SelectedMembers instance. An enumeration taken
        /// earlier from VerticalAxisDimensions still sees the old list.
        /// </summary>
        public void Clear()
        {
            SelectedMembers.Clear();
            HorizontalAxisDimension = string.Empty;
            this.yAxisDimensions = new List<string>();
        }
        
        /// <summary>
        /// Returns false when the id is not on the vertical axis. A null or empty id throws.
        /// </summary>
        public bool RemoveVerticalDimension(string dimensionId)
        {
            if (string.IsNullOrEmpty(dimensionId))
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }

            if (!this.yAxisDimensions.Contains(dimensionId))
            {
                return false;
            }

            this.yAxisDimensions.Remove(dimensionId);
            return true;
        }

        /// <summary>
        /// Appends to the end and returns false for an id already present, so this method never
        /// adds a duplicate.
        /// </summary>
        public bool AddVerticalDimensions(string dimensionId)
        {
            if (string.IsNullOrEmpty(dimensionId))
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }

            if (this.yAxisDimensions.Contains(dimensionId))
            {
                return false;
            }

            this.yAxisDimensions.Add(dimensionId);
            return true;
        }

        /// <summary>
        /// An ID not in the list is left out, so nothing changes. Moving down
        /// from the last place keeps the dimension last.
        /// </summary>
        public void MoveVerticalDimensions(string dimensionId, bool moveUp)
        {
            int actualIndex = this.yAxisDimensions.IndexOf(dimensionId);

            if (actualIndex < 0)
            {
                return;
            }

            // Removing first and then inserting at a neighbouring index moves the item by one
            // place. Example: [a,b,c] with c moved up has index 2, becomes [a,b], and inserting at
            // 1 gives [a,c,b]. Moving the first item up reinserts it at 0.
            this.yAxisDimensions.Remove(dimensionId);

            if (moveUp)
            {
                this.yAxisDimensions.Insert(actualIndex > 0 ? actualIndex - 1 : 0, dimensionId);
            }
            else
            {
                // Example: moving a down in [a,b,c] leaves [b,c], and inserting at Min(1,2)=1
                // gives [b,a,c]. The Min keeps the index within Count after the removal.
                this.yAxisDimensions.Insert(Math.Min(actualIndex + 1, this.yAxisDimensions.Count), dimensionId);
            }
        }

        /// <summary>
        /// Rebuilds CubeDimensions from the current state by parsing each key back to an int. A key
        /// that does not parse becomes dimension 0, because ParsingHelper returns the default.
        /// </summary>
        public CubeDimensions CreateViewStateCubeDimensions()
        {
            List<CubeDimension> dims = new List<CubeDimension>();
            foreach (var entry in SelectedMembers)
            {
                int dimId = ParsingHelper.Parse<int>(entry.Key);
                dims.Add(new CubeDimension(dimId, entry.Value));
            }

            return new CubeDimensions(HorizontalAxisDimension, VerticalAxisDimensions, dims);
        }

        /// <summary>
        /// Exchanges the horizontal dimension with the first vertical one only; any further
        /// vertical dimensions stay where they are. With no vertical dimensions, First throws
        /// InvalidOperationException.
        /// </summary>
        public void SwapRowsAndColumns()
        {
            string temp = HorizontalAxisDimension;
            this.HorizontalAxisDimension = this.VerticalAxisDimensions.First();
            this.yAxisDimensions[0] = temp;
        }

        public string ToXml(ViewState viewState)
        {
            // A null view state is replaced by a new one. ViewStateInfo is filled from the current
            // state only when it is missing, so an existing ViewStateInfo is serialized as given.
            viewState = viewState ?? new ViewState();
            CubeDimensions cubeDims = CreateViewStateCubeDimensions();
            if (viewState.ViewStateInfo == null)
            {
                viewState.ViewStateInfo = new ViewStateInfo(cubeDims);
            }

            StringBuilder sb = new StringBuilder();
            XmlSerializer serializer = new XmlSerializer(typeof(ViewState));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd declarations. Omitting the XML declaration leaves a bare element that
            // GetClientUploadDataXml can embed.
            ns.Add(string.Empty, string.Empty);

            using (XmlWriter xmlWriter = XmlWriter.Create(sb, new System.Xml.XmlWriterSettings {OmitXmlDeclaration = true}))
            {
                serializer.Serialize(xmlWriter, viewState, ns);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds the upload payload, or returns an empty string when no level id is found or the
        /// sheet has no cube metadata model. The rows argument is inserted verbatim, so it must
        /// already be XML markup.
        /// </summary>
        public string GetClientUploadDataXml(string rows, string level, ISheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            string clientUploadData = string.Empty;
            string levelId = null;
            string workingPlanXml = string.Empty;

            // When "-1" is on either axis, the level argument is used. Otherwise TryGetValue
            // leaves levelId null if the map has no "-1" entry.
            bool hasLevelAsDimension = this.VerticalAxisDimensions.Contains("-1") || this.HorizontalAxisDimension.Equals("-1", StringComparison.Ordinal);

            // Check if the available HE is treated as a dimension or as a selected level in the POV
            if (hasLevelAsDimension)
            {
                levelId = level;
            }
            else
            {
                SelectedMembers.TryGetValue("-1", out levelId);
            }

            if (!string.IsNullOrEmpty(levelId))
            {
                var model = sheet.cubeMetaDataModel;

                if (model != null)
                {
                    // The lookup falls back from the plain id, to the id with an "R" prefix, and
                    // then to the first value of the level dimension.
                    var cubeVal = model.LevelDim.getCubeValById(levelId);

                    cubeVal = cubeVal ?? model.LevelDim.getCubeValById("R" + levelId);

                    cubeVal = cubeVal ?? model.LevelDim.getFirstCubeVal();

                    workingPlanXml = "<working-plan sel-dv-id=\"" + (cubeVal.idAsIntStr()) + "\" />";

                    var viewStateXML = ToXml(null);

                    var rowsXML = string.Format(CultureInfo.InvariantCulture, "<rows>{0}</rows>", rows);

                    // The children appear in this order: working-plan, rows, then the view state.
                    // ToXml(null) builds that view state fresh from this wrapper.
                    clientUploadData = string.Format(CultureInfo.InvariantCulture, "<client-upload-data coarsestStrataId=\"{0}\">{1}{2}{3}</client-upload-data>", sheet.CoarsestStratumId, workingPlanXml, rowsXML, viewStateXML);
                }
            }

            return clientUploadData;
        }
    }
}
