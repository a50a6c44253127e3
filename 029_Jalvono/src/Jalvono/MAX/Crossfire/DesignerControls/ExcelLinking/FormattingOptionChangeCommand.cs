/*
 * A WPF command that applies a formatting option to the linked-data row behind a data grid cell.
 * Its parameter must be a two-element object array holding the option string and a
 * DataGridCellInfo. It throws ArgumentException when the count or the element types are wrong.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class FormattingOptionChangeCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        public FormattingOptionChangeCommand(IManageLinksViewModel parent)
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
            // A non-null parameter that is not an object array makes this cast throw
            // InvalidCastException. A null parameter gets past the cast and fails the length
            // check, since null?.Length is null and so is not 2.
            object[] parameters = (object[])parameter;
            if (parameters?.Length != 2)
            {
                throw new ArgumentException($"Two parameters are needed to execute this command.");
            }

            string formattingOption = parameters[0] as string;
            if (formattingOption == null)
            {
                throw new ArgumentException(message: $"The first parameter should be a {typeof(string)}.");
            }

            object dataGridCellInfoObj = parameters[1];
            DataGridCellInfo dataGridCellInfo;
            // DataGridCellInfo is a struct, so the type is tested before unboxing, and any other
            // value ends in the ArgumentException below.
            if (dataGridCellInfoObj is DataGridCellInfo)
            {
                dataGridCellInfo = (DataGridCellInfo)dataGridCellInfoObj;
            }
            else
            {
                throw new ArgumentException(message: $"The second parameter should be of {typeof(DataGridCellInfo)}.");
            }

            // If the row item is not a LinkedDataItem, the as cast hands null to the view model.
            viewModel.ChangeFormatForLink(dataGridCellInfo.Item as LinkedDataItem, formattingOption);
        }
    }
}
