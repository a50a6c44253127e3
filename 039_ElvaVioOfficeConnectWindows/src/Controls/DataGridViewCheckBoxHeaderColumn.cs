/*
 * A check box column that puts a DataGridViewCheckBoxHeaderCell in its header and listens to that
 * cell's CheckedChanged. When the header changes, the handler first commits any pending edit. It
 * then writes the new state into this column's cell on each row that is neither the new row nor
 * read-only, and finally forwards the event. subscribedHeaderCell records which header cell holds
 * the handler, so the subscription can be moved when the column joins a grid.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Check box column whose header has a check box too: checking or unchecking the header sets
    /// the value of every row of the column, then raises <see cref="HeaderCheckedChanged"/>.
    /// </summary>
    public class DataGridViewCheckBoxHeaderColumn : DataGridViewCheckBoxColumn
    {
        private DataGridViewCheckBoxHeaderCell subscribedHeaderCell;

        public DataGridViewCheckBoxHeaderColumn()
        {
            this.HeaderCell = new DataGridViewCheckBoxHeaderCell();
        }

        public event EventHandler<CheckBoxCheckedChangedEventArgs> HeaderCheckedChanged;

        public HorizontalAlignment HeaderCheckBoxAlignment
        {
            // If the header cell is of another type, reading gives Center and setting does
            // nothing.
            get => (this.HeaderCell as DataGridViewCheckBoxHeaderCell)?.CheckBoxAlignment ?? HorizontalAlignment.Center;
            set
            {
                if (this.HeaderCell is DataGridViewCheckBoxHeaderCell headerCell)
                {
                    headerCell.CheckBoxAlignment = value;
                }
            }
        }

        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();

            // The header cell may have been replaced since the column was made.
            if (this.subscribedHeaderCell != null)
            {
                // Detaching first keeps a header cell from getting the handler twice when the grid
                // changes more than once.
                this.subscribedHeaderCell.CheckedChanged -= this.HandleHeaderCheckedChanged;
            }

            this.subscribedHeaderCell = this.HeaderCell as DataGridViewCheckBoxHeaderCell;
            if (this.subscribedHeaderCell != null)
            {
                this.subscribedHeaderCell.CheckedChanged += this.HandleHeaderCheckedChanged;
            }
        }

        private void HandleHeaderCheckedChanged(object sender, CheckBoxCheckedChangedEventArgs e)
        {
            var grid = this.DataGridView;
            if (grid != null)
            {
                // Ends the current edit before the loop writes new values into the column.
                grid.EndEdit();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // The new-row placeholder and read-only cells keep their values.
                    if (!row.IsNewRow && !row.Cells[this.Index].ReadOnly)
                    {
                        row.Cells[this.Index].Value = e.Checked;
                    }
                }
            }

            // Raised even when the column belongs to no grid and no row was changed.
            this.HeaderCheckedChanged?.Invoke(this, e);
        }
    }
}
