/*
 * Wraps one Excel range as a planning cell and keeps cached copies of its value in sync with the
 * sheet. The constructor records the cell's row and column, then calls UpdateValues to classify
 * the current contents. UpdateValues fills the type flags, the numeric value and the string form.
 * Each setter writes to Excel first and then calls UpdateValues again, so the cached fields follow
 * every write.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Common;
using Excel = Microsoft.Office.Interop.Excel;
using System.Globalization;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class ExcelPlanningCell : PlanningCell
    {
        private const int INVALID_FORMULA = -2146826259;
        private const int INVALID_FORMULAVALUE = -2146826273;

        public Excel.Range cell { get; private set; }
        /// <summary>
        /// The getter reads the cached dval; the setter goes through Value2 so the cache is
        /// refreshed.
        /// </summary>
        public override double DoubleValue { get { return dval; } set { Value2 = value; } }

        public ExcelPlanningCell(Excel.Range cell)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");

            this.cell = cell;
            // The address is captured once here and is not updated later.
            CellAddress = new CellAddress(cell.Row, cell.Column);
            UpdateValues();
        }

        private void UpdateValues()
        {
            // Every flag is cleared first so that only the flags of the branch taken below stay
            // set.
            stringVal = false;
            doubleVal = false;
            dateVal = false;
            blankVal = false;
            invFormula = false;
            isOverflow = false;
            if (cell.Value == null)
            {
                blankVal = true;
                dval = 0;
                sval = "";
            }
            else
            {
                // The branch depends on the runtime type of Value, not Value2. For a
                // date-formatted cell, Value is a DateTime while Value2 is the serial number
                // stored in dval.
                Type type = cell.Value.GetType();
                if (type == typeof(string))
                {
                    stringVal = true;
                    sval = cell.Value2;
                }
                else if (type == typeof(Double))
                {
                    doubleVal = true;
                    dval = cell.Value2;
                    // The en-US culture makes the decimal separator a period, so 1234.5 becomes
                    // "1234.5" whatever the user's locale.
                    sval = string.Format(new CultureInfo("en-US"), "{0}", dval);
                    isOverflow = Utilities.checkMaxFloat(sval);
                    // The error check runs only for cells that hold a formula.
                    if (cell.HasFormula && cell.Application.WorksheetFunction.IsError(cell))
                    {
                        invFormula = true;
                    }
                }
                else if (type == typeof(DateTime))
                {
                    dateVal = true;
                    dval = cell.Value2;
                    // A null separator splits on whitespace, and only the first token is kept.
                    sval = ((DateTime)cell.Value).ToString("MM/dd/yyyy", CultureInfo.CreateSpecificCulture("en-US")).Split((string[])null, StringSplitOptions.RemoveEmptyEntries)[0];
                }
                else if (type == typeof(Int32))
                {
                    // Integers set no type flag, so every flag stays false.
                    dval = cell.Value2;
                    sval = string.Format(new CultureInfo("en-US"), "{0}", dval);
                    if (cell.HasFormula && cell.Application.WorksheetFunction.IsError(cell))
                    {
                        invFormula = true;
                    }
                }
                else if (type == typeof(Boolean))
                {
                    // Booleans are flagged as strings, with dval set to 1 or 0 and sval set to
                    // "True" or "False".
                    stringVal = true;
                    dval = cell.Value2 ? 1 : 0;
                    sval = string.Format(new CultureInfo("en-US"), "{0}", cell.Value2);
                }
                else
                {
                    Logger.WriteVerbose("Unknown type in APCell initialization {0} default to number ", type.Name);
                    stringVal = true;
                    sval = string.Format(new CultureInfo("en-US"), "{0}", cell.Value2);
                }
            }
        }

        public override object Value
        {
            get
            {
                return cell.Value;
            }
            set
            {
                cell.Value = value;
                UpdateValues();
            }
        }

        public override object Value2
        {
            get
            {
                return cell.Value2;
            }
            set
            {
                cell.Value2 = value;
                UpdateValues();
            }
        }
    }
}
