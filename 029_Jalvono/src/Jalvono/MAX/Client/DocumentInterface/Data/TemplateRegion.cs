/*
 * Holds a set of cell selections on one named worksheet and turns them into address and
 * description strings. Equals, and CreateAreas whenever it runs, sort MyRegions in place with
 * SelectionInfo's own ordering, so calling them reorders the stored list. The public formatters
 * call CreateAreas when there is more than one selection. CreateAreas walks the sorted list and
 * merges neighbouring cells into blocks, each returned as a new TemplateRegion. GetExcelAddress
 * and GetExcelSelectionDescription then format each block as one cell or a first:last range and
 * join the blocks with commas.
 */
namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    [Serializable]
    public class TemplateRegion
    {
        private string sheetName;
        /// <summary>
        /// Created here so every constructor can add to it at once; the MyRegions setter can still
        /// replace it, including with null.
        /// </summary>
        private List<SelectionInfo> regions = new List<SelectionInfo>();

        public TemplateRegion()
        {
        }

        public TemplateRegion(string sheetName, SelectionInfo si)
        {
            this.sheetName = sheetName;
            this.MyRegions.Add(si);
        }

        /// <summary>
        /// AddRange copies the given selections into this region's own list, so later changes to
        /// the caller's list do not reach this region.
        /// </summary>
        public TemplateRegion(string sheetName, List<SelectionInfo> sis)
        {
            this.sheetName = sheetName;
            this.MyRegions.AddRange(sis);
        }

        public string SheetName
        {
            get
            {
                return this.sheetName;
            }
            set
            {
                this.sheetName = value;
            }
        }

        public List<SelectionInfo> MyRegions
        {
            get
            {
                return this.regions;
            }
            set
            {
                this.regions = value;
            }
        }

        public bool EntireColumnSelected { get; set; }

        public bool EntireRowSelected { get; set; }

        public override bool Equals(object obj)
        {
            TemplateRegion region = (TemplateRegion)obj;
            if (region == null)
            {
                return false;
            }

            if (!this.sheetName.Equals(region.sheetName))
            {
                return false;
            }

            // Sorting both lists in place makes the check ignore insertion order: selections added
            // as [B, A] and [A, B] compare equal, and both objects keep the sorted order
            // afterwards.
            this.regions.Sort();
            region.regions.Sort();

            if (this.regions.Count != region.regions.Count)
            {
                return false;
            }

            for (int i = 0; i < this.regions.Count; i++)
            {
                if (!this.regions[i].Equals(region.regions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// ORs together one flag per selection kind; a cell plus a row selection gives Cell | Row,
        /// kinds other than Cell, Row and Col add nothing, and an empty list gives None.
        /// </summary>
        public ExcelSelectionTypes GetAllSelectionTypes()
        {
            ExcelSelectionTypes excelSelection = ExcelSelectionTypes.None; ;
            foreach (SelectionInfo si in MyRegions)
            {
                switch (si.MyExcelSelection)
                {
                    case ExcelSelection.Cell:
                        excelSelection |= ExcelSelectionTypes.Cell;
                        break;

                    case ExcelSelection.Row:
                        excelSelection |= ExcelSelectionTypes.Row;
                        break;

                    case ExcelSelection.Col:
                        excelSelection |= ExcelSelectionTypes.Column;
                        break;

                    default:
                        break;
                }
            }

            return excelSelection;
        }

        /// <summary>
        /// True only for exactly one selection whose block key has a non-empty noteblock id; a null
        /// list, an empty list or several selections give false.
        /// </summary>
        public bool CheckIfNoteblockSelected()
        {
            if (this.MyRegions == null || this.MyRegions.Count != 1)
            {
                return false;
            }

            SelectionInfo si = this.MyRegions[0];

            if (si.BlockKey == null || String.IsNullOrEmpty(si.BlockKey.NoteblockId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Formats one area from CreateAreas: the first cell's description, then a colon and the
        /// last cell's address. Every area holds at least one cell, so index 0 always exists.
        /// </summary>
        private string GetExcelSelectionDescriptionSingleArea()
        {
            if (MyRegions.Count == 1)
            {
                return MyRegions[0].GetExcelSelectionDescription();
            }
            else
            {
                return String.Format("{0}:{1}", MyRegions[0].GetExcelSelectionDescription(), MyRegions[MyRegions.Count - 1].GetExcelAddress());
            }
        }

        /// <summary>
        /// An empty list takes the else branch, and CreateAreas then returns no areas, so the
        /// result is an empty string.
        /// </summary>
        public string GetExcelSelectionDescription()
        {
            if (MyRegions.Count == 1)
            {
                return MyRegions[0].GetExcelSelectionDescription();
            }
            else
            {
                TemplateRegion[] areas = CreateAreas();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < areas.Length; i++)
                {
                    sb.Append(areas[i].GetExcelSelectionDescriptionSingleArea());
                    if (i != (areas.Length - 1))
                    {
                        sb.Append(", ");
                    }
                }

                return sb.ToString();
            }
        }

        private string GetExcelAddressSingleArea()
        {
            if (MyRegions.Count == 1)
            {
                return MyRegions[0].GetExcelSingleCellAddress();
            }
            else
            {
                return String.Format("{0}:{1}", MyRegions[0].GetExcelAddress(), MyRegions[MyRegions.Count - 1].GetExcelAddress());
            }
        }

        /// <summary>
        /// One selection gives its single-cell address; several give one address or first:last
        /// range per area, joined with ", ". Four cells in a square plus one apart give two parts.
        /// </summary>
        public string GetExcelAddress()
        {
            if (MyRegions.Count == 1)
            {
                return MyRegions[0].GetExcelSingleCellAddress();
            }
            else
            {
                TemplateRegion[] areas = CreateAreas();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < areas.Length; i++)
                {
                    sb.Append(areas[i].GetExcelAddressSingleArea());
                    if (i != (areas.Length - 1))
                    {
                        sb.Append(", ");
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Working block for CreateAreas: MultiCells keeps cells row after row, and maxCol is the
        /// highest column seen, which fixes how far a following row must reach.
        /// </summary>
        private class Area
        {
            public int maxCol;
            public List<SelectionInfo> MultiCells = new List<SelectionInfo>();
        }

        public TemplateRegion[] CreateAreas()
        {
            List<Area> areas = new List<Area>();
            // Grouping only looks at cells next to each other in the sorted list, so it needs
            // SelectionInfo's ordering to put a row's cells in column order before the next row.
            MyRegions.Sort();
            for (int i = 0; i < MyRegions.Count; i++)
            {
                var info = MyRegions[i];
                Area area = null;
                foreach (Area a in areas)
                {
                    var last = a.MultiCells[a.MultiCells.Count - 1];
                    if (last.Row == info.Row && info.Column == last.Column + 1)
                    {
                        area = a;
                        area.MultiCells.Add(info);
                        if (area.maxCol < info.Column)
                        {
                            area.maxCol = info.Column;
                        }

                        break;
                    }
                    else
                    {
                        // A row starting at the area's first column joins only if the cells out to
                        // maxCol follow it in the list. Example: (1,1),(1,2),(2,1),(2,2) give
                        // maxCol 2 after row 1. At (2,1) the loop checks one more cell, finds
                        // (2,2), and adds both, leaving one four-cell area.
                        if (info.Row == last.Row + 1 && info.Column == a.MultiCells[0].Column)
                        {
                            bool complete = true;

                            // The loop runs maxCol - info.Column times, which is the area's width
                            // minus one, so it checks the rest
                            // of the new row beyond info.
                            for (int col = 1; (col <= a.maxCol - info.Column); col++)
                            {
                                int next = i + col;
                                if (next >= MyRegions.Count)
                                {
                                    complete = false;
                                    break;
                                }

                                var sel = MyRegions[next];
                                if (sel.Row != info.Row || sel.Column != (info.Column + col))
                                {
                                    complete = false;
                                    break;
                                }
                            }

                            if (complete)
                            {
                                area = a;
                                area.MultiCells.AddRange(MyRegions.GetRange(i, (a.maxCol - info.Column) + 1));
                                // Skips the cells just taken; the outer loop's own i++ then lands
                                // on the first unused cell.
                                i += (a.maxCol - info.Column);
                                break;
                            }
                        }
                    }
                }

                // No area accepted the cell, so it starts a one-cell area with maxCol at its
                // column; a row that stops short of maxCol therefore begins a separate area.
                if (area == null)
                {
                    area = new Area();
                    area.MultiCells.Add(info);
                    area.maxCol = info.Column;
                    areas.Add(area);
                }
            }

            List<TemplateRegion> theAreas = new List<TemplateRegion>();
            foreach (var area in areas)
            {
                // Each area becomes a region on the same sheet whose MyRegions is the area's own
                // list; the entire-row and entire-column flags are not carried over.
                TemplateRegion areaRegion = new TemplateRegion();
                areaRegion.sheetName = this.sheetName;
                areaRegion.MyRegions = area.MultiCells;
                theAreas.Add(areaRegion);
            }

            return theAreas.ToArray();
        }
    }
}
