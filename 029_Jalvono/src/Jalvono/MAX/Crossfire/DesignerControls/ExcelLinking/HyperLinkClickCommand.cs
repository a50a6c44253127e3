/*
 * Handles a click on a hyperlink cell in the linked-data grid, choosing the action by the clicked
 * column's display position. Position 2 opens the row's source file and position 4 highlights its
 * destination. Only the first cell of the parameter is used. A parameter that is not a cell
 * sequence, an empty sequence, or a row that is not a LinkedDataItem makes it do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class HyperLinkClickCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;

        public HyperLinkClickCommand(IManageLinksViewModel parent)
        {
            this.viewModel = parent ?? throw new ArgumentNullException(paramName: nameof(parent));
        }
        public event EventHandler CanExecuteChanged
        {
            add {}
            remove {}
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            var dataGridCellInfos = parameter as IEnumerable<DataGridCellInfo>;
            if (dataGridCellInfos == null)
            {
                return;
            }

            var dataGridCellInfo = dataGridCellInfos.FirstOrDefault();
            
            // FirstOrDefault on an empty sequence yields the default struct, which this comparison
            // catches.
            if (dataGridCellInfo == default(DataGridCellInfo))
            {
                return;
            }
            
            if (!(dataGridCellInfo.Item is LinkedDataItem))
            {
                return;
            }

            // These are display indexes, so they follow the on-screen column order. If the columns
            // are reordered, a different column triggers each action.
            const int sourceFileColumnDisplayIndex = 2;
            const int destinationLinkColumnDisplayIndex = 4;

            int columnDisplayIndex = dataGridCellInfo.Column.DisplayIndex;
            
            if (columnDisplayIndex == sourceFileColumnDisplayIndex)
            {
                viewModel.OpenSourceFile(dataGridCellInfo.Item as LinkedDataItem);
                return;
            }

            if (columnDisplayIndex == destinationLinkColumnDisplayIndex)
            {
                viewModel.HighlightDestination(dataGridCellInfo.Item as LinkedDataItem);
            }
        }
    }
}
