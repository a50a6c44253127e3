/*
 * Shows two read-only lists of MergeItem: conflicts, where a checkbox per row picks the server or
 * the local value, and invalid changes. The constructor binds each non-empty list to its grid and
 * collapses the split panel of an empty one. Checkbox edits are committed straight into
 * UseServerValue. Painting reads that flag to highlight the chosen value cell, so a change of the
 * header checkbox repaints both value columns. Percentage values are reformatted for the current
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Windows.Controls;

namespace ElvaVio.Planning.ExcelAddIn
{
    public partial class ChangeConflictForm : Form
    {
        /// <summary>
        /// Both sequences must be non-null, but either may be empty.
        /// </summary>
        public ChangeConflictForm(IEnumerable<MergeItem> conflicts, IEnumerable<MergeItem> invalidChanges)
        {
            if (conflicts == null)
            {
                throw new ArgumentNullException("conflicts");
            }
            if (invalidChanges == null)
            {
                throw new ArgumentNullException("invalidChanges");
            }

            InitializeComponent();

            // An empty list leaves its binding source unbound and collapses its half of the split,
            // so the other list gets the space.
            if (conflicts.Any())
            {
                changeConflictBindingSource.DataSource = conflicts;
            }
            else
            {
                splitContainer1.Panel1Collapsed = true;
                splitContainer1.Panel1.Hide();
            }

            if (invalidChanges.Any())
            {
                invalidChangeBindingSource.DataSource = invalidChanges;
            }
            else
            {
                splitContainer1.Panel2Collapsed = true;
                splitContainer1.Panel2.Hide();
            }

            // Subscribed after InitializeComponent, because that is where the column is created.
            useServerValueCheckBoxColumn.HeaderCheckedChanged += UseServerValueCheckBoxColumnHeaderCheckedChanged;
        }

        /// <summary>
        /// Repaints both value columns so their highlight follows the new UseServerValue state.
        /// </summary>
        private void UseServerValueCheckBoxColumnHeaderCheckedChanged(object sender, CheckBoxCheckedChangedEventArgs e)
        {
            // Need to invalidate the columns so subsequent cell painting refreshes correctly
            conflictsDataGridView.InvalidateColumn(serverValueDataGridViewTextBoxColumn.Index);
            conflictsDataGridView.InvalidateColumn(localValueDataGridViewTextBoxColumn.Index);
        }

        private void conflictsDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commit any checkbox edits immediately
            if (conflictsDataGridView.IsCurrentCellDirty)
            {
                // Without this commit the checkbox value stays in the editor until the cell loses
                // focus, and CellPainting would read a stale UseServerValue.
                conflictsDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void conflictsDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Row index -1 is the header row, which has no bound MergeItem.
            if (e.RowIndex <= -1)
            {
                return;
            }

            // Highlight the whole cell if it's selected (checkbox and background color  because the checkbox looks bad as is)
            if (e.ColumnIndex == serverValueDataGridViewTextBoxColumn.Index ||
                e.ColumnIndex == localValueDataGridViewTextBoxColumn.Index)
            {
                var change = (MergeItem)changeConflictBindingSource[e.RowIndex];
                // With UseServerValue true the server cell is drawn in selection colours and the
                // local cell is not; with false it is the other way round.
                var selected = e.ColumnIndex == serverValueDataGridViewTextBoxColumn.Index
                                        ? change.UseServerValue
                                        : !change.UseServerValue;
                if (selected)
                {
                    e.CellStyle.BackColor = e.CellStyle.SelectionBackColor;
                    e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor;
                }
            }
            // Making the selection colours equal the normal ones hides the grid's own selection
            // highlight, so only the chosen value stands out.
            e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
            e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
        }

        private void conflictsDataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Format the display values of percentages to be correct for the users selected locale
            if (e.ColumnIndex == serverValueDataGridViewTextBoxColumn.Index ||
                e.ColumnIndex == localValueDataGridViewTextBoxColumn.Index)
            {
                var change = conflictsDataGridView.Rows[e.RowIndex].DataBoundItem as MergeItem;
                double doubleValue;
                if (change != null
                    && change.DisplayAsType == DisplayAsType.Percentage
                    && double.TryParse(e.Value.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out doubleValue))
                {
                    // "P" multiplies by 100, so a stored "0.25" shows as 25 percent with two
                    // decimals. Text that fails to parse, such as text with a thousands separator,
                    // is shown unchanged.
                    e.Value = doubleValue.ToString("P", CultureInfo.CurrentCulture);
                }
            }
        }
    }
}
