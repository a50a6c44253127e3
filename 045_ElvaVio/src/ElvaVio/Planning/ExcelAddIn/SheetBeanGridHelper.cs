/*
 * Builds a table from (dimension, value id) to dimension values for the dimensions in a sheet
 * bean's columns, so a value at any depth of its dimension's tree can be found by id. The
 * constructor fills the table once, and GetDimensionValue then only reads it, returning null for
 * unknown pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class SheetBeanGridHelper
    {
        /// <summary>
        /// Keying on the dimension together with the id keeps equal ids from different dimensions
        /// apart.
        /// </summary>
        private readonly Dictionary<(Dimension, int), DimensionValue> dimensionValueLookup;
        public SheetBeanGridHelper(SheetBeans.SheetBean sheetBean)
        {
            if(sheetBean == null)
            {
                throw new ArgumentNullException(nameof(sheetBean));
            }

            // A null anywhere along this chain yields null, which produces an empty lookup rather
            // than an error.
            IEnumerable<Dimension> dimensions = sheetBean.LoadSheetStructureResponse?.Sheet?.SheetColumns?.Columns?.OfType<Dimension>();

            dimensionValueLookup = GenerateDimensionValueLookup(dimensions);

        }

        public DimensionValue GetDimensionValue(Dimension dimension, int id)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException(nameof(dimension));
            }

            if(!dimensionValueLookup.TryGetValue( (dimension, id), out var dimensionValue))
            {
                return null;
            }

            return dimensionValue;
        }

        private static Dictionary<(Dimension, int), DimensionValue> GenerateDimensionValueLookup(IEnumerable<Dimension> dimensions)
        {
            var lookup = new Dictionary<(Dimension, int), DimensionValue>();
            if( dimensions != null )
            {
                foreach (Dimension dimension in dimensions)
                {
                    foreach (DimensionValue value in dimension.Values)
                    {
                        // Top-level values and all their flattened descendants are added;
                        // Dictionary.Add throws ArgumentException if the same id appears twice
                        // within one dimension.
                        lookup.Add((dimension, value.Id), value);
                        foreach (DimensionValue v in value.Values.FlattenTree(dv => dv.Values))
                        {
                            lookup.Add((dimension, v.Id), v);
                        }
                    }
                }
            }

            return lookup;
        } 
    }
}
