/*
 * Represents one cube dimension: its descriptive fields, a map of its values keyed by value id,
 * and the root value above them. The owning model fills the map through addCubeVal while it builds
 * the value tree, and later resolves values by id through getCubeValById. The axis checks ask that
 * same model whether its row, column or slicer list holds a dimension with this id. The special
 * dimensions are recognised by fixed id strings, which is separate from the tagType
 * classification.
 */
namespace CubeSheetBeans
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CubeDim
    {
        /// <summary>
        /// Codes for tagType, each tested by one of the typeXxxAttribute methods below.
        /// </summary>
        public const int AccountAttributeType = 1;
        public const int LevelAttributeType = 2;
        public const int DimensionAttributeType = 3;

        /// <summary>
        /// Reserved ids of the special dimensions, compared as strings by IsLevel, IsAccount and
        /// IsTime and looked up by the model's LevelDim, AccountsDim and TimeDim.
        /// </summary>
        public const string LevelId = "-1";
        public const string AccountsId = "-2";
        public const string TimeId = "-3";

        public readonly string id;
        public readonly string name;
        public readonly string code;
        public readonly bool editable;
        public readonly string tip;
        public readonly bool attribute;
        public readonly int tagType;
        public readonly int idAsInt;
        public readonly int parentId;

        /// <summary>
        /// Keyed by CubeVal.i and filled only through addCubeVal; the root value is kept apart in
        /// rootVal and is not in this map.
        /// </summary>
        private Dictionary<string, CubeVal> values;

        public CubeVal rootVal
        {
            get; private set;
        }

        public CubeMetaDataModel model
        {
            get; private set;
        }

        public CubeDim(
            CubeMetaDataModel model,
            string id,
            string name,
            string code,
            bool isEditable,
            string tip,
            bool isAttribute,
            int tagType,
            int parentId,
            CubeVal root)
        {
            this.id = id;
            // XmlConvert.ToInt32 parses with culture-independent rules, so "-2" gives -2 and a
            // null or blank id gives 0; a non-numeric id throws FormatException here in the
            // constructor.
            this.idAsInt =
                string.IsNullOrWhiteSpace(id) ? 0 : System.Xml.XmlConvert.ToInt32(id);
            this.name = name;
            this.code = code;
            this.editable = isEditable;
            this.tip = tip;
            this.rootVal = root;
            this.attribute = isAttribute;
            this.tagType = tagType;
            this.parentId = parentId;

            values = new Dictionary<string, CubeVal>();
            this.model = model;
        }

        public bool IsAccount 
        { 
            get 
            {
                // A null id yields false instead of throwing.
                return id?.Equals(AccountsId, System.StringComparison.CurrentCulture) ?? false;
            } 
        }

        public bool IsTime 
        { 
            get
            {
                return id?.Equals(TimeId, System.StringComparison.CurrentCulture) ?? false;
            } 
        }

        public bool IsLevel 
        { 
            get
            {
                return id?.Equals(LevelId, System.StringComparison.CurrentCulture) ?? false;
            } 
        }

        public bool typeLevelAttribute()
        {
            return tagType == LevelAttributeType;
        }

        public bool typeAccountAttribute()
        {
            return tagType == AccountAttributeType;
        }

        public bool typeDimensionAttribute()
        {
            return tagType == DimensionAttributeType;
        }

        public void addCubeVal(CubeVal cv)
        {
            if (cv == null)
            {
                throw new ArgumentNullException(nameof(cv));
            }
            // Dictionary.Add throws on a duplicate key, so value ids must be unique within one
            // dimension.
            values.Add(cv.i, cv);
        }

        public CubeVal getCubeValById(string id)
        {
            CubeVal cv = null;

            // An unknown id leaves cv null, so callers get null rather than an exception.
            values.TryGetValue(id, out cv);

            return cv;
        }

        /*
         * This function will get the first cube val in the top level of the dimension.
         * 
         * @param cubeDim - The dimension that we are operating on (probably row)
         * @retur the leftmost value in that dim row
         */
        public CubeVal getFirstCubeVal()
        {
            CubeVal first = null;

            // Takes whatever entry the dictionary enumerates first rather than following
            // rootVal.FirstChild; with no values the default pair has a null Value, so null is
            // returned.
            first = values.FirstOrDefault().Value;

            return first;
        }

        public bool onSlicer()
        {
            return onAxis(model.SlicerDims);
        }

        /// <summary>
        /// Early implementation
        /// </summary>
        /// <returns></returns>
        public bool onRows()
        {
            return onAxis(model.RowDims);
        }

        public bool onColumn()
        {
            return onAxis(model.ColDims);
        }

        private bool onAxis(List<CubeDim> axis)
        {
            // Matches by id string rather than by reference, and needs model to be set, as the
            // constructor requires.
            CubeDim found = axis.Find(d => { return d.id.Equals(id, StringComparison.CurrentCulture); });

            return found != null;
        }
    }
}
