/*
 * Deletes the span around the caret or selection in the label expression held by the label
 * definitions view model.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;
using System.Windows.Input;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	internal class RemoveLabelTokenCommand : BaseCommand
	{
		private readonly LabelDefinitionsViewModel model;

		private LabelInsertionValidationResult ValidateInsertionPoint()
		{
			return LabelExpressionValidator.ValidateInsertionPoint(model.LabelExpressionText, model.LabelExpressionSelectionStart);
		}

		public RemoveLabelTokenCommand(LabelDefinitionsViewModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Enabled exactly when the caret position, checked without the selection length, is not a
		/// valid insertion point.
		/// </summary>
		protected override bool CanExecuteInternal(object parameter)
		{
			return !ValidateInsertionPoint().IsValidInsertionPoint;
		}

		protected override void ExecuteInternal(object parameter)
		{
			RemoveExpression();
		}

		private void RemoveExpression()
		{
			// Given the selection length as well, the validator returns the span to delete. A
			// valid insertion point removes nothing, but requery still runs.
			LabelInsertionValidationResult labelInsertionValidationResult = LabelExpressionValidator.ValidateInsertionPoint(model.LabelExpressionText, model.LabelExpressionSelectionStart, model.LabelExpressionSelectionLength);
			if (!labelInsertionValidationResult.IsValidInsertionPoint)
			{
				model.LabelExpressionSelectionStart = labelInsertionValidationResult.ValidatedSelectionStart;
				model.LabelExpressionSelectionLength = labelInsertionValidationResult.ValidatedSelectionLength;
				if (!string.IsNullOrEmpty(model.LabelExpressionSelectedText))
				{
					model.LabelExpressionSelectedText = string.Empty;
				}
				else
				{
					// Example: text "abcdefg" with validated start 2 and length 3 keeps "ab" plus
					// the text from index 5, giving "abfg".
					model.LabelExpressionText = model.LabelExpressionText.Substring(0, model.LabelExpressionSelectionStart) + model.LabelExpressionText.Substring(model.LabelExpressionSelectionStart + model.LabelExpressionSelectionLength);
				}
			}
			// Asks WPF to re-query every command's CanExecute, so enabled states match the edited
			// text.
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
