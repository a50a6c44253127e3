/*
 * Exposes a list of Column objects to data binding with an adjusted property set, in which each
 * Column property is passed through except StrataVisibilityInfo, which becomes one descriptor per
 * stratum. The stratum count comes from the first item, so an empty list yields no stratum
 * properties. The result sits in a static cache shared by every instance until
 * InvalidatePropertiesCache clears it.
 */
using System.ComponentModel;
using System.Linq;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class ColumnCollection : BindingList<Column>, ITypedList
    {
        private static PropertyDescriptorCollection properties;

        public static void InvalidatePropertiesCache()
        {
            properties = null;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (properties != null)
            {
                return properties;
            }

            var baseProperties = TypeDescriptor.GetProperties(typeof (Column));

            // add all the strata properties, for each strata, add a new property
            
            var numStrata = this.FirstOrDefault()?.StrataVisibilityInfo.Count ?? 0;

            // The StrataVisibilityInfo slot is dropped and one slot is added per stratum, so 5
            // base properties with 3 strata give 5 + 3 - 1 = 7 entries.
            var ar = new PropertyDescriptor[baseProperties.Count + numStrata - 1];

            int i = 0;
            foreach (PropertyDescriptor pd in baseProperties)
            {
                if (pd.Name == nameof(Column.StrataVisibilityInfo))
                {
                    for (int s = 0; s < numStrata; s++)
                    {
                        // Each descriptor gets the original descriptor plus the stratum index s,
                        // so strata appear in index order where StrataVisibilityInfo stood.
                        ar[i++] = new StrataVisibilityInfoPropertyDescriptor(pd, s);
                    }
                }
                else
                {
                    ar[i++] = pd;
                }
            }

            properties = new PropertyDescriptorCollection(ar);

            return properties;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }
    }
}
