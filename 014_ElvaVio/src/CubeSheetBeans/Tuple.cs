namespace CubeSheetBeans
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using System.Collections.Generic;

    /// <summary>
    /// Tuples represents a "coordinate".
    /// There should be one member for a particular dimension.
    /// </summary>
    public class Tuple
    {
        public readonly bool totalRow;

        public List<CubeVal> members
        {
            get; private set;
        }

        public CubeMetaDataModel model
        {
            get; private set;
        }

        public Tuple(
            List<CubeVal> members, 
            CubeMetaDataModel model, 
            bool totalRow)
        {
            this.members = members;
            this.model = model;
            this.totalRow = totalRow;
        }

        /// <summary>
        /// When more than one member matches the dimension, the last one wins. A null dimId throws.
        /// </summary>
        private CubeVal getCubeValByDimId(string dimId)
        {
            CubeVal cv = null;

            members.ForEach(v => {
                if (v != null && v.Dimension != null 
                    && dimId.Equals(v.Dimension.id, System.StringComparison.CurrentCulture))
                {
                    cv = v;
                }
            } );

            return cv;
        }

        public CubeVal getCubeValByDim(CubeDim dim) 
        {
            if (dim == null)
            {
                throw new System.ArgumentNullException(nameof(dim));
            }

            return getCubeValByDimId(dim.id);
        }

        public CubeVal getLevelCubeVal() 
        { 
            return getCubeValByDimId(CubeDim.LevelId); 
        }

        public CubeVal getAccountCubeVal() 
        { 
            return getCubeValByDimId(CubeDim.AccountsId); 
        }

        public CubeVal getTimeCubeVal() 
        { 
            return getCubeValByDimId(CubeDim.TimeId); 
        }


        // This is a bit clunky but I'm working on a problem in the old code that used strings for dimIds.
        // Some are > 0 so I can't flip to < 0.  So I implemented these constants here in cube dim and hoisted
        // the dim Id logic to a couple levels above it makes more sense.

        #region ugly filter stuff here

        private List<CubeVal> axisVals(List<CubeDim> axisDims, System.Func<CubeVal, bool> filter = null)
        {
            List<CubeVal> vals = new List<CubeVal>();

            axisDims.ForEach(d => 
            { 
                CubeVal dimCV = getCubeValByDimId(d.id);

                if (dimCV != null) 
                {
                    // The filter picks values to exclude: members it returns true for are left
                    // out.
                    if (filter == null || !filter(dimCV))
                    {
                        vals.Add(dimCV);
                    }
                }
            });

            return vals;
        }


        public List<CubeVal> slicerVals(System.Func<CubeVal, bool> filter = null)
        {
            return axisVals(model.SlicerDims, filter);
        }

        public List<CubeVal> rowsVals(System.Func<CubeVal, bool> filter = null)
        {
            return axisVals(model.RowDims, filter);
        }

        public List<CubeVal> colsVals(System.Func<CubeVal, bool> filter = null)
        {
            return axisVals(model.ColDims, filter);
        }

        /// <summary>
        /// The filter is ignored; all three dimension getters return the model's own live lists.
        /// </summary>
        public List<CubeDim> rowDims(System.Func<CubeVal, bool> filter = null)
        {
            return model.RowDims;
        }

        public List<CubeDim> colDims(System.Func<CubeVal, bool> filter = null)
        {
            return model.ColDims;
        }

        public List<CubeDim> slicerDims(System.Func<CubeVal, bool> filter = null)
        {
            return model.SlicerDims;
        }
        #endregion

        /// <summary>
        /// Produces new tuple with sourcCV dim axis element replaced by its parent.  
        /// In other words, it retains all other members of the tuple.
        /// </summary>
        /// <param name="sourceCV">Must belong tuple already.</param>
        /// <returns>A tuple with the parent member instead of sourceCV</returns>
        public Tuple stepUp(CubeVal sourceCV, object cell)
        {
            if (sourceCV == null)
            {
                throw new System.ArgumentNullException(nameof(sourceCV));
            }

            CubeVal parentCV = sourceCV.Parent;

            // Need to check for the TopSentinel or it will take sentinel as a parent member
            if (parentCV == null || parentCV.isTopSentinelValue)
            {
                return null;
            }

            List<CubeVal> newMembers = new List<CubeVal>();
            members.ForEach(cv => 
            {
                if (cv.Dimension != sourceCV.Dimension)
                {
                    newMembers.Add(cv);
                }
                else
                {
                    newMembers.Add(parentCV);
                }
            } );

            // The new tuple is never a total row, even when the source tuple was one.
            return new Tuple(newMembers, model, false);
        }

        public Tuple swapTuple(CubeVal newCv, object val)
        {
            List<CubeVal> newMembers = new List<CubeVal>();
            members.ForEach(cv =>
            {
                // newCv must not be null, and it replaces every member from its own dimension. If
                // no member shares that dimension, the tuple is copied unchanged.
                if (cv.Dimension != newCv.Dimension)
                {
                    newMembers.Add(cv);
                }
                else
                {
                    newMembers.Add(newCv);
                }
            } );

            return new Tuple(newMembers, model, false);
        }
    }
}
