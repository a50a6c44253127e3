/*
 * Holds a dimension list name, which also serves as its text form.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    public class DimensionListInfo
    {
        public string Name
        {
            get;
            set;
        }

        public DimensionListInfo(string name)
        {
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
