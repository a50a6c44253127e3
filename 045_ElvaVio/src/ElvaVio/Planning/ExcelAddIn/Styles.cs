/*
 * Computes and applies Excel cell formatting for planning sheets. Per-cell Styles values are built
 * from a grid cell, its account row and the column header (GetStyle, styleCellByHeader).
 * GetRowStyles and getRowStylesByHeader then merge adjacent equal styles into horizontal runs that
 * carry start and end rows and columns. applyStyle writes one run onto an Interop Range and can
 * skip properties equal to the defaults, so only differences reach Excel. Helpers such as
 * ApplyHeaderIndicatorStyle, StyleColumnByHeader and styleChange write straight onto a Range
 * without building a Styles value, and every colour is kept as the OLE integer that Excel's
 * Interior.Color and Font.Color accept.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using Microsoft.Office.Interop.Excel;
using SheetBeans;
using System;
using System.Collections.Generic;
using System.Drawing;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Holds one formatting run: font, colours and number format, plus the inclusive sheet
    /// rectangle it covers. A colour left at -1 was never set, and applyStyle then leaves that
    /// property of the range untouched.
    /// </summary>
    internal class Styles
    {
        public const int DefaultFontSize = 9;
        public const string NumberStyle = "Number";
        public const string PercentStyle = "Percent";
        public const string CurrencyStyle = "Currency";
        /// <summary>
        /// Public Color values for version shading. Their OLE forms below are computed once when
        /// the type initialises, so assigning new values here later does not change the indicator
        /// or cell colours.
        /// </summary>
        public static Color CurrentVersionInteriorColor = Color.FromArgb(208, 209, 209);
        public static Color ShadowVersion1InteriorColor = Color.FromArgb(91, 198, 224);
        public static Color ShadowVersion2InteriorColor = Color.FromArgb(151, 124, 157);
        /// <summary>
        /// OLE colour integers computed once from System.Drawing colours. Several share a value:
        /// group rows use the locked grey, and rollup and total cells are built from the same
        /// source value.
        /// </summary>
        private static readonly int silver = ColorTranslator.ToOle(Color.Silver);
        private static readonly int invFmlaColor = ColorTranslator.ToOle(Color.Salmon);
        private static readonly int actualsCellColor = ColorTranslator.ToOle(Color.Green);
        private static readonly int rlpColor = ColorTranslator.ToOle(Color.FromArgb(0xdee6fe));
        private static readonly int lckColor = ColorTranslator.ToOle(Color.FromArgb(0xe8e8e8));
        private static readonly int CurrentVersionIndicatorColor = ColorTranslator.ToOle(CurrentVersionInteriorColor);
        private static readonly int ShadowVersion1IndicatorColor = ColorTranslator.ToOle(ShadowVersion1InteriorColor);
        private static readonly int ShadowVersion2IndicatorColor = ColorTranslator.ToOle(ShadowVersion2InteriorColor);
        /// <summary>
        /// Shadow (comparison-version) data cells reuse the current-version grey; the two shadow
        /// colours are used only on the header indicator cell.
        /// </summary>
        private static readonly int ShadowVersionCellsColor = CurrentVersionIndicatorColor;
        private static readonly int totalColor = ColorTranslator.ToOle(Color.FromArgb(0xdee6fe));
        private static readonly int chgColor = ColorTranslator.ToOle(Color.FromArgb(0x0000ff));
        private static readonly int groupRowColor = lckColor;
        public static readonly int DefaultForegroundColor = ColorTranslator.ToOle(Color.Black);
        public static readonly int DefaultInteriorColor = ColorTranslator.ToOle(Color.White);
        /// <summary>
        /// Inclusive Excel coordinates of the run. They stay -1 until GetRowStyles,
        /// getRowStylesByHeader or GetChangeCellStyle fill them in.
        /// </summary>
        private int _xlStartRow = -1;
        private int _xlStartCol = -1;
        private int _xlEndRow = -1;
        private int _xlEndCol = -1;
        // interior color
        private int _interiorColor = -1;
        // number format
        public String numberFormat = String.Empty;

        public int xlStartRow
        {
            get => _xlStartRow;
        }
        public int xlStartCol
        {
            get => _xlStartCol;
        }
        public int xlEndRow
        {
            get => _xlEndRow;
        }
        public int xlEndCol
        {
            get => _xlEndCol;
            // The only coordinate with a public setter, so outside code can widen a run without
            // moving its start.
            set => _xlEndCol = value;
        }
        public int interiorColor
        {
            get => _interiorColor;
        }
        /// <summary>
        /// Public fields that back the read-only properties below. A foreground of -1 means
        /// applyStyle does not touch the font colour.
        /// </summary>
        public int _foregroundColor = -1;
        public int _fontSize = DefaultFontSize; //9
        private bool _fontBold = false;
        public bool fontBold
        {
            get => _fontBold;
        }
        private bool _fontItalic = false;
        public bool fontItalic
        {
            get => _fontItalic;
        }
        /// <summary>
        /// Number of columns in the run, derived from the inclusive bounds; start 3 and end 5 give
        /// 3.
        /// </summary>
        public int len
        {
            get => _xlEndCol - _xlStartCol + 1;
        }
        public int foregroundColor
        {
            get => _foregroundColor;
        }
        public int fontSize
        {
            get => _fontSize;
        }

        /// <summary>
        /// Builds a style with black text on the locked grey. Its coordinates stay -1, so the
        /// caller must place it before using it as a run.
        /// </summary>
        public static Styles getLockedCellStyle()
        {
            Styles style = new Styles();
            style._foregroundColor = DefaultForegroundColor;
            style._interiorColor = lckColor;
            return style;
        }

        /// <summary>
        /// Colours a header's indicator cell. With no comparison version it is the current-version
        /// grey only when the header has a comparison column, and white otherwise. Comparison
        /// orders 1 and 2 get their own shadow colours, and any other order resets to white.
        /// </summary>
        public static void ApplyHeaderIndicatorStyle(Range indicatorCell, Header header)
        {
            if (indicatorCell == null) throw new ArgumentNullException("indicatorCell");
            if (header == null) throw new ArgumentNullException("header");
            if (header.ComparisonVersion == null)
            {
                if (header.HasComparisonColumn)
                {
                    ApplyInteriorColor(indicatorCell, CurrentVersionIndicatorColor);
                }
                else
                {
                    ResetRangeStyle(indicatorCell);
                }
            }
            else
            {
                switch (header.ComparisonVersion.Order)
                {
                    case 1:
                        ApplyInteriorColor(indicatorCell, ShadowVersion1IndicatorColor);
                        break;
                    case 2:
                        ApplyInteriorColor(indicatorCell, ShadowVersion2IndicatorColor);
                        break;
                    default:
                        ResetRangeStyle(indicatorCell);
                        break;
                }
            }
        }

        /// <summary>
        /// Only the interior is reset to white; font and number format stay as they are.
        /// </summary>
        public static void ResetRangeStyle(Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            ApplyInteriorColor(range, DefaultInteriorColor);
        }
        // *************************
        // get style(s) from GridCell
        // *************************
        public static Styles GetStyle(ISheet sheet, GridCell c, AccountTreeNode row, APSheetType type)
        {
            // Builds the style of one data cell from the cell flags, its row and its column
            // header; the coordinates are left for the caller to fill.
            if (sheet == null) throw new ArgumentNullException("sheet");
            if (c == null) throw new ArgumentNullException("c");
            if (row == null) throw new ArgumentNullException("row");
            // A split row is drawn as locked. For a splitable column the row counts as split when
            // its first child is split; for a non-splitable column it counts as split when the row
            // itself is split.
            bool isSplit = (c.splitable && row.FirstChild != null && row.FirstChild.ChildSplit) || (!c.splitable && row.ChildSplit);
            Styles s = new Styles();
            if (c.isBold) { s._fontBold = true; }
            else
            {
                s._fontBold = false;
            }
            // Formula cells are italic, and bold follows the cell's own flag.
            if (c.hasFormula) s._fontItalic = true;

            // Text colour precedence: valid actuals are green, invalid non-formula cells are
            // salmon, and everything else is black. An invalid formula cell keeps black text
            // because its salmon goes to the interior instead.
            if (c.isActuals && !c.isInvalid) { s._foregroundColor = actualsCellColor; }
            else if (c.isInvalid && !c.hasFormula) { s._foregroundColor = invFmlaColor; }
            else { s._foregroundColor = DefaultForegroundColor; }

            // Interior precedence, first match wins: invalid formula, shadow version, locked or
            // split, total row, group row, rollup cell, non-editable row, then white. A total row
            // is the locked grey on balance sheets and the total colour elsewhere, while a locked
            // cell in a total row is grey on every sheet type.
            if (c.isInvalid && c.hasFormula) s._interiorColor = invFmlaColor;
            else if (c.IsShadow) s._interiorColor = ShadowVersionCellsColor;
            else if (c.isLocked || isSplit) s._interiorColor = lckColor;
            else if (row.IsTotal)
            {
                if (type == APSheetType.Balance) s._interiorColor = lckColor;
                else
                    s._interiorColor = totalColor;
            }
            else if (row.stGroupRow) s._interiorColor = groupRowColor;
            else if (c.isRollup) s._interiorColor = rlpColor;
            else if (!row.CanEdit) s._interiorColor = lckColor;
            else s._interiorColor = DefaultInteriorColor;

            // The column-level format (percent or text) is set first; the measure rule below can
            // still replace it.
            string forcedFormatting = GetColumnFormatting(sheet, c);
            if (!String.IsNullOrEmpty(forcedFormatting))
            {
                s.numberFormat = forcedFormatting;
            }

            Header h = sheet.SheetModel.header[c.Index];
            if (h.type == Header.ColType.measure)
            {
                // A measure cell gets a percent format when its row is decimal, or when it is a
                // total whose parent is decimal, but only while the cell value is blank or
                // whitespace. A filled cell keeps the format set above.
                if ((row.DisplayAsType == DisplayAsType.@decimal || (row.IsTotal && row.parent?.DisplayAsType == DisplayAsType.@decimal))
                    && String.IsNullOrWhiteSpace(c.value))
                {
                    s.numberFormat = "0%";
                }
            }
            return s;
        }
        private static string GetColumnFormatting(ISheet sheet, GridCell gridCell)
        {
            // Returns the column's forced Excel number format: "0%" for decimal headers, and "@"
            // (text) for string headers or for dimension-leaf columns backed by a text driver.
            // Otherwise it returns null and the cell keeps its default format.
            Header hdr = sheet.SheetModel.header[gridCell.Index];

            switch (hdr.DataType)
            {
                case DisplayAsType.@decimal:
                    return "0%";
                case DisplayAsType.@string:
                    return "@";
            }

            // Only dimension-leaf columns can map to a driver, and without the dims and drivers
            // lookup there is nothing to check.
            if (hdr.type != Header.ColType.dimLeaf || sheet.SheetModel.dimsAndDrivers == null)
            {
                return null;
            }

            ColumnItem sheetCol;
            if (!sheet.SheetModel.dimsAndDrivers.TryGetValue(hdr.id, out sheetCol))
            {
                return null;
            }

            // A column item that is not a Driver gets no forced format.
            Driver driver = sheetCol as Driver;
            if (driver != null && driver.DriverType == DriverType.text)
            {
                return "@";
            }

            return null;
        }

        // style by ap grid header
        private static Styles styleCellByHeader(Header h, Styles style = null, Range rg = null)
        {
            // Fills interior and number format from the header alone and reuses the caller's
            // Styles, so coordinates already set on it survive. A comparison version wins over
            // non-editable, which wins over rollup.
            if (style == null)
            {
                style = new Styles();
            }
            if (h.ComparisonVersion != null)
            {
                style._interiorColor = ShadowVersionCellsColor;
            }
            else if (!h.isEditable)
            {
                style._interiorColor = lckColor;
            }
            else if (h.type == Header.ColType.dimRollup)
            {
                style._interiorColor = rlpColor;
            }
            else
            {
                style._interiorColor = DefaultInteriorColor;
            }

            // Other data types leave numberFormat as it was.
            switch (h.DataType)
            {
                case DisplayAsType.@decimal:
                    style.numberFormat = "0%";
                    break;
                case DisplayAsType.@string:
                    style.numberFormat = "@";
                    break;
            }

            return style;
        }

        // *************************
        // get styles array for a given row
        // *************************
        public static ICollection<Styles> GetRowStyles(ISheet sheet, AccountTreeNode row, APSheetType type, StyleOptions styleOptions)
        {
            // Returns one Styles per run of adjacent visible columns with equal formatting, or one
            // full-width group-row run when GroupStyle is set. A row without a dataRow yields an
            // empty list.
            if (sheet == null) throw new ArgumentNullException("sheet");
            if (row == null) throw new ArgumentNullException("row");

            var arrStyles = new List<Styles>();
            var dataRow = row.dataRow;
            if (dataRow == null)
            {
                return arrStyles;
            }

            // We use adjustment for hidden columns,
            // so we start to style from "Adjustment" column instead of the first column.
            var adjustment = sheet.FirstDataColumn - sheet.FirstColumn;

            Styles curStyles = null;
            // Group style ignores the cell contents and paints the row's visible columns with the
            // group grey.
            bool groupStyleOnly = styleOptions.HasFlag(StyleOptions.GroupStyle);
            if (!groupStyleOnly)
            {
                // Calulated offset for the start column.
                int offset = 0;
                bool includeDefaultStyles = styleOptions.HasFlag(StyleOptions.IncludeDefaults);
                // dataRow and the sheet headers are indexed together, so header[i] describes cell
                // i.
                for (var i = 0; i < dataRow.Length; i++)
                {
                    var gc = dataRow[i];
                    var header = sheet.SheetModel.header[i];

                    if (header.IsHiddenColumn)
                    {    // If the current column was defined as should be hidden.
                        continue;    // Then we don't need to apply any styles to it since it's display will be turned off anyway.
                    }

                    // We need to keep "null" grid cells for Excel.
                    Styles s = gc != null ? GetStyle(sheet, gc, row, type) : new Styles();
                    // offset counts only visible columns, so hidden ones leave no gap. With cells
                    // 0 to 3 and cell 1 hidden, cells 0, 2 and 3 land on xlColumn+adjustment plus
                    // 0, 1 and 2.
                    s._xlStartRow = s._xlEndRow = row.xlRow;
                    // offstetted column number
                    s._xlStartCol = s._xlEndCol = row.xlColumn + adjustment + offset;
                    offset++;
                    // An equal style extends the current run by one column instead of adding an
                    // entry, so three equal neighbours give one run with len 3.
                    if (s.same(curStyles))
                    {
                        curStyles._xlEndCol++;
                    }
                    else
                    {
                        // Without IncludeDefaults a default-looking run is not added but still
                        // becomes curStyles, so the equal cells after it merge into the skipped
                        // run and are left out too.
                        if (includeDefaultStyles || !IsDefaultStyle(s))
                            arrStyles.Add(s);
                        curStyles = s;
                    }
                }
            }
            else
            {
                var s = new Styles();
                s._xlStartRow = s._xlEndRow = row.xlRow;
                s._xlStartCol = row.xlColumn + adjustment;
                // The width comes from VisibleHeaderCount; 12 visible headers starting at column 4
                // cover columns 4 to 15.
                s._xlEndCol = s._xlStartCol + sheet.SheetModel.VisibleHeaderCount - 1;
                s._interiorColor = groupRowColor;
                arrStyles.Add(s);
            }

            return arrStyles;
        }

        private static bool IsDefaultStyle(Styles s)
        {
            // True when the style is black on white, size 9, neither bold nor italic, and has no
            // number format.
            return s.fontSize == DefaultFontSize
                && s.foregroundColor == DefaultForegroundColor
                && s.interiorColor == DefaultInteriorColor
                && !s.fontBold
                && !s.fontItalic
                && String.IsNullOrWhiteSpace(s.numberFormat);
        }

        public static ICollection<Styles> getRowStylesByHeader(List<Header> header, int row)
        {
            // Builds header-driven runs for one sheet row, with columns numbered from 1 in header
            // order and equal neighbours merged. A null header entry gives a blank style, and a
            // null list gives an empty result.
            List<Styles> arrStyles = new List<Styles>();
            Styles cur_style = null;
            if (header != null)
            {
                for (int j = 0; j < header.Count; j++)
                {
                    Header h = header[j];
                    Styles s = new Styles();
                    s._xlStartRow = s._xlEndRow = row;
                    s._xlStartCol = s._xlEndCol = j + 1;
                    if (h != null)
                    {
                        styleCellByHeader(h, s);
                    }
                    if (s.same(cur_style))
                    {
                        cur_style._xlEndCol++;
                    }
                    else
                    {
                        arrStyles.Add(s);
                        cur_style = s;
                    }
                }
            }
            return arrStyles;
        }

        private static void ApplyInteriorColor(Range range, int color)
        {
            range.Interior.Color = color;
        }

        public static void ApplyStyle(Range rg, Styles s)
        {
            // Writes every set property, defaults included.
            applyStyle(rg, s, StyleOptions.IncludeDefaults);
        }
        public static void applyStyle(Range rg, Styles s, StyleOptions styleOptions)
        {
            // Without IncludeDefaults, a size or colour equal to its default is skipped. Bold and
            // italic are only ever switched on, and the number format is set only when non-blank,
            // so this call never clears formatting already on the range.
            bool includeDefaults = styleOptions.HasFlag(StyleOptions.IncludeDefaults);
            if (includeDefaults || s.fontSize != DefaultFontSize)
                rg.Font.Size = s.fontSize;

            if (s.foregroundColor != -1)
                if (includeDefaults || s.foregroundColor != DefaultForegroundColor)
                    rg.Font.Color = s.foregroundColor;

            if (s.interiorColor != -1)
                if (includeDefaults || s.interiorColor != DefaultInteriorColor)
                    rg.Interior.Color = s.interiorColor;

            if (s.fontBold)
                rg.Font.Bold = true;
            if (s.fontItalic)
                rg.Font.Italic = true;

            if (!String.IsNullOrWhiteSpace(s.numberFormat))
                rg.NumberFormat = s.numberFormat;
        }

        public override int GetHashCode()
        {
            // Combines the formatting fields. Coordinates are excluded, so runs at different
            // positions can hash alike.
            return GeneralUtility.CombineHashCodes(_fontBold, _fontItalic, _fontSize, _interiorColor, _foregroundColor, numberFormat);
        }

        public override bool Equals(object obj)
        {
            Styles objStyles = obj as Styles;
            if (objStyles == null) return false;
            return same(objStyles);
        }

        public bool same(Styles style)
        {
            // Compares bold, italic, interior, foreground and number format and ignores
            // coordinates, which is what lets the row builders merge neighbouring cells.
            return style != null &&
                (_fontBold == style._fontBold &&
                _fontItalic == style._fontItalic &&
                _interiorColor == style._interiorColor &&
                style._foregroundColor == _foregroundColor &&
                style.numberFormat == numberFormat);
        }

        /// <summary>
        /// Public mutable colour for header cells, starting as silver.
        /// </summary>
        public static int HeaderColor = silver;


        public static void styleColumnByHeader(AccountTreeNode row, Header hdr, ColumnItem sheetCol, Range rg, bool modeledSheet, Version apv)
        {
            StyleColumnByHeader(row, hdr, sheetCol, rg, modeledSheet, apv, StyleOptions.IncludeDefaults);
        }
        public static void StyleColumnByHeader(AccountTreeNode row, Header hdr, ColumnItem sheetCol, Range rg, bool modeledSheet, Version apv, StyleOptions styleOptions)
        {
            // Styles a whole column range straight on Excel. On modeled sheets the range turns
            // locked grey when the row and column split settings disagree, the column or its item
            // is read-only, or the row cannot be edited; otherwise it is set to white only when
            // IncludeDefaults is given.
            bool includeDefaults = styleOptions.HasFlag(StyleOptions.IncludeDefaults);
            // When defaults are included, a non-editable column first gets white; on modeled
            // sheets the lock check below then turns it grey.
            if (!hdr.isEditable & includeDefaults)
            {
                rg.Interior.Color = DefaultInteriorColor;
            }
            if (includeDefaults)
                rg.Font.Size = DefaultFontSize;
            //check for column split/assignable row compatibility
            if (modeledSheet &&
                ((row.ChildSplit && sheetCol != null && !sheetCol.CanSplit) //  row is split but column isn't
                || (row.IsSplit && row.FirstChild != null && sheetCol != null && row.FirstChild.ChildSplit && sheetCol.CanSplit) // column is split but row isn't
                || !hdr.isEditable || (sheetCol != null && sheetCol.IsReadOnly) || !row.CanEdit)) // read only column or row
            {
                rg.Interior.Color = lckColor;
            }
            else if (includeDefaults)
            {
                rg.Interior.Color = DefaultInteriorColor;
            }
            // Actuals versions get green text, but only on modeled sheets.
            if (modeledSheet && apv != null && apv.VersionType == VersionType.Actuals)
                rg.Font.Color = actualsCellColor;
            // Other data types leave the range's number format alone.
            switch (hdr.DataType)
            {
                case DisplayAsType.@decimal:
                    rg.NumberFormat = "0%";
                    break;
                case DisplayAsType.@string:
                    rg.NumberFormat = "@";
                    break;
            }
        }

        public static void styleChange(Range rg)
        {
            // Marks an edited range directly in Excel with bold text in the change colour.
            Microsoft.Office.Interop.Excel.Font font = rg.Font;
            font.Color = chgColor;
            font.Bold = true;
        }

        public static Styles GetChangeCellStyle(CellAddress cellAddress)
        {
            // Gives the same look as styleChange, but as a single-cell run that can go through
            // applyStyle together with other runs.
            Styles s = new Styles();
            s._fontBold = true;
            s._foregroundColor = chgColor;
            s._xlStartRow = s._xlEndRow = cellAddress.Row;
            s._xlStartCol = s._xlEndCol = cellAddress.Column;
            return s;
        }
    }
}
