/*
 * Holds a cube's dimensions and builds Tuple coordinates from them. GetCubeMetadataModel is the
 * only way to create one: for each source dimension it makes a CubeDim with a sentinel root,
 * builds its value tree depth first and registers it in allDims. It then puts the dimensions named
 * by the horizontal ids on the column list, those named by the vertical ids on the row list, and
 * every other dimension on the slicer list. CreateTuple later resolves one value per row
 * dimension, one from the first column dimension and the selected member of each slicer dimension.
 */
namespace CubeSheetBeans
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// This class encapsulates all the metadata about the model.
    /// It is also a factory class providing methods to instantiate
    /// Tuples.
    /// </summary>
    public class CubeMetaDataModel
    {
        /// <summary>
        /// Order matters: CreateTuple pairs rowDimIds[n] with rowDims[n].
        /// </summary>
        private List<CubeDim> rowDims;
        public List<CubeDim> RowDims { get { return rowDims; } }

        private List<CubeDim> colDims;
        public List<CubeDim> ColDims { get { return colDims; } }

        private List<CubeDim> slicerDims;
        public List<CubeDim> SlicerDims { get { return slicerDims; } }

        /// <summary>
        /// Keyed by CubeDim.id and filled only inside the factory, so a dimension added directly
        /// through addRowDim, addColDim or addSlicerDim is not found by getDimById.
        /// </summary>
        private Dictionary<string, CubeDim> allDims;

        /// <summary>
        /// Private, so instances come only from GetCubeMetadataModel.
        /// </summary>
        private CubeMetaDataModel()
        {
            rowDims = new List<CubeDim>();
            colDims = new List<CubeDim>();
            slicerDims = new List<CubeDim>();

            allDims = new Dictionary<string, CubeDim>();
        }

        /// <summary>
        /// Appends without checking for duplicates or registering the dimension in allDims.
        /// </summary>
        public void addRowDim(CubeDim csd)
        {
            rowDims.Add(csd);
        }

        public void addColDim(CubeDim csd)
        {
            colDims.Add(csd);
        }

        public void addSlicerDim(CubeDim csd)
        {
            slicerDims.Add(csd);
        }

        private void addDim(CubeDim cd)
        {
            // A second dimension with the same id throws ArgumentException and aborts the whole
            // build.
            allDims.Add(cd.id, cd);
        }

        public bool getDimById(string dimId, out CubeDim dim)
        {
            return allDims.TryGetValue(dimId, out dim);
        }

        /// <summary>
        /// This is the brute force way to implement this.  It loops over each dimension
        /// asking for the cube value by Id.  
        /// 
        /// But it is not clear that the client has an efficient implementation.
        /// Many of the methods that do not need this value will pay that penalty too.
        /// </summary>
        /// <param name="cvId"></param>
        /// <returns></returns>
        public bool getCubeValById(string cvId, out CubeVal cubeVal)
        {
            // Null or empty ids return false without scanning; otherwise the first dimension whose
            // map holds the id wins, so an id present in two dimensions resolves to whichever one
            // the dictionary enumerates first.
            cubeVal = null;

            if (string.IsNullOrEmpty(cvId))
            {
                return false;
            }

            List<KeyValuePair<string, CubeDim>> dims = allDims.ToList();
            foreach (KeyValuePair<string, CubeDim> kvp in dims)
            {
                if ((cubeVal = kvp.Value.getCubeValById(cvId)) != null)
                {
                    break;
                }
            }

            return cubeVal != null;
        }

        public Tuple CreateTuple(string[] rowDimIds, string colId, CubeViewStateWrapper cubeViewState)
        {
            bool isTotalRow = false;

            if (rowDimIds == null)
            {
                throw new ArgumentNullException(nameof(rowDimIds));
            }
            if (colId == null)
            {
                throw new ArgumentNullException(nameof(colId));
            }
            if (cubeViewState == null)
            {
                throw new ArgumentNullException(nameof(cubeViewState));
            }
            // Each row dimension needs exactly one id, in the same order as RowDims.
            if (rowDimIds.Length != RowDims.Count)
            {
                throw new ArgumentException("rowDimIds and RowDims must have same count ", nameof(rowDimIds));
            }

            List<CubeVal> members = new List<CubeVal>();

            for (int lp = 0; lp < rowDimIds.Length; lp += 1)
            {
                // A row id that matches neither directly nor as a total id adds nothing, so the
                // tuple can end up with fewer members than there are row dimensions.
                CubeVal cd = rowDims[lp]?.getCubeValById(rowDimIds?[lp]);

                if (cd != null)
                {
                    // we found the row value in the cube
                    members.Add(cd);
                }
                // TOTTAL row values in XML start with T_
                else if (rowDimIds[lp].StartsWith("T_", StringComparison.CurrentCulture))
                {
                    // remove the T_
                    // check if this dim contains that 
                    cd = rowDims[lp].getCubeValById(rowDimIds[lp].Remove(0, 2));
                    // For example "T_42" is not in the map, so "42" is tried; if that exists it
                    // becomes the member and the whole tuple is flagged as a total row.
                    if (cd != null)
                    {
                        members.Add(cd);
                        isTotalRow = true;
                    }
                }
            }

            // Only the first column dimension is used, and its value is added even when the lookup
            // returns null; an empty column list makes colDims[0] throw
            // ArgumentOutOfRangeException.
            CubeVal colVal = colDims[0].getCubeValById(colId);
            members.Add(colVal);

            // If any dims are sliced in, add their values
            SlicerDims.ForEach(s =>
            {
                string memberId = null;
                // A slicer dimension with no entry in SelectedMembers, or with an id it does not
                // hold, contributes no member.
                if (cubeViewState.SelectedMembers.TryGetValue(s.id, out memberId))
                {
                    CubeVal cv = s.getCubeValById(memberId);
                    if (cv != null)
                    {
                        members.Add(cv);
                    }
                }
            });

            return new Tuple(members, this, isTotalRow);
        }

        /// <summary>
        /// Creates the model by reading the xml and populating the beans
        /// </summary>
        public static CubeMetaDataModel GetCubeMetadataModel(CubeDimensions cubeDims)
        {
            if (cubeDims == null) 
            {
                throw new ArgumentNullException(nameof(cubeDims));
            }

            CubeMetaDataModel model = new CubeMetaDataModel();

            foreach (CubeDimension cd in cubeDims.Dimensions)
            {
                // Sentinel root with id "0", a name such as "Time_Root", an empty attribute string
                // and no parent; that combination sets isTopSentinelValue, which Tuple.stepUp
                // checks so it never steps up onto the root.
                CubeVal top = new CubeVal(
                    "0", 
                    string.Format(CultureInfo.InvariantCulture, "{0}_Root", cd.Name), 
                    "", 
                    null);

                // The id is formatted with the invariant culture, so the special dimensions' ids
                // come out as the exact strings held in the CubeDim constants.
                CubeDim cubeDim = new CubeDim(model, cd.Id.ToString(CultureInfo.InvariantCulture),
                    cd.Name, cd.Code, cd.IsEditable, cd.Tip, cd.IsAttribute,
                    cd.TagType, cd.ParentId, top);
                // Links the root back to its dimension; the root itself is never added to the
                // dimension's value map.
                top.setDim(cubeDim);

                // Build recursive structure using depth first traversal.
                buildTree(cd.CubeDimensionValues, cubeDim, top);

                // Make the model aware of the dimension
                model.addDim(cubeDim);
            }

            // Pieces are not trimmed, so an id with spaces around it matches no key and is skipped
            // like any unknown id.
            string[] colDimIds = cubeDims.HorizontalDimensionId.Split(',');

            Array.ForEach(
                colDimIds,
                s =>
                {
                    if (model.allDims.TryGetValue(s, out CubeDim d))
                    {
                        model.addColDim(d);
                    }
                });

            // Unknown ids are dropped, so rowDims can be shorter than the vertical list;
            // CreateTuple's count check is against rowDims.
            string[] rowDimIds = cubeDims.VerticalDimensionIds.ToArray();
            Array.ForEach(
                rowDimIds,
                s =>
                {
                    if (model.allDims.TryGetValue(s, out CubeDim d))
                    {
                        model.addRowDim(d);
                    }
                });

            // Runs after both axes are filled: anything on neither axis becomes a slicer
            // dimension, while a dimension listed on both axes sits on both lists.
            foreach (KeyValuePair<string, CubeDim> kvp in model.allDims)
            {
                if (!model.colDims.Contains(kvp.Value) && !model.rowDims.Contains(kvp.Value))
                {
                    model.slicerDims.Add(kvp.Value);
                }
            }

            return model;
        }

        /// <summary>
        /// Special case
        /// </summary>
        /// <returns></returns>
        public CubeDim LevelDim 
        {
            // Yields null when the cube has no dimension with this id; AccountsDim and TimeDim
            // below behave the same.
            get
            {
                CubeDim dim = null;
                getDimById(CubeDim.LevelId, out dim);
                return dim;
            }
        }

        /// <summary>
        /// Special case
        /// </summary>
        /// <returns></returns>
        public CubeDim AccountsDim
        {
            get
            {
                CubeDim dim = null;
                getDimById(CubeDim.AccountsId, out dim);
                return dim;
            }
        }

        /// <summary>
        /// Special case
        /// </summary>
        /// <returns></returns>
        public CubeDim TimeDim
        {
            get
            {
                CubeDim dim = null;
                getDimById(CubeDim.TimeId, out dim);
                return dim;
            }
        }

        /// <summary>
        /// Depth first: each value's whole subtree is built before the next sibling is linked.
        /// </summary>
        private static void buildTree(
            IEnumerable<CubeDimensionValue> values,
            CubeDim dim, 
            CubeVal parent)
        {
            if (dim == null) 
            { 
                throw new ArgumentNullException(nameof(dim)); 
            }

            // A null child collection marks a leaf.
            if (values == null) { return; }

            CubeVal prevCV = null;

            foreach (CubeDimensionValue cdv in values)
            {
                // The parent is passed to the constructor, so every value knows its parent before
                // it is linked into the chain.
                CubeVal cv = new CubeVal(cdv.Id, cdv.Name, cdv.AttributeList, parent);
                dim.addCubeVal(cv);
                cv.setDim(dim);

                // Recursive call
                buildTree(cdv.CubeDimensionValues, dim, cv);

                // Children form a singly linked chain in source order: for values A, B and C under
                // P, P.FirstChild is A, A.NextSibling is B and B.NextSibling is C.
                if (prevCV != null)
                {
                    prevCV.addNextSibling(cv);
                }
                else
                {
                    parent.addFirstChild(cv);
                }

                prevCV = cv;
            }
        }
    }
}
