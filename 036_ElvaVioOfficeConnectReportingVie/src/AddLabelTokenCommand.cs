/*
 * Inserts the display texts of the label values selected in LabelDefinitionsViewModel into the
 * label expression text, each followed by a space, at the model's caret. LabelExpressionValidator
 * first checks the current selection; if the insertion point is invalid, the caret moves to the
 * validated start and the selection is collapsed. When replacement is enabled and the validated
 * selection is non-empty, the first non-empty value replaces that selection and later values are
 * inserted. After each value the caret moves past it, so several values land in list order.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Command for inserting a label expression token into the label editor
    /// </summary>
    internal class AddLabelTokenCommand : BaseCommand
    {
        private readonly LabelDefinitionsViewModel model;
        private const char Space = ' ';
        /// <summary>
        /// When true, the first inserted value replaces the validated non-empty selection instead
        /// of being inserted next to it.
        /// </summary>
        private readonly bool supportDragDropReplace;

        public AddLabelTokenCommand(LabelDefinitionsViewModel model, bool supportDragDropReplace)
        {
            this.model = model;
            this.supportDragDropReplace = supportDragDropReplace;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            var selectedLabelTypeValues = model.SelectedLabelTypeValues;
            return selectedLabelTypeValues != null && selectedLabelTypeValues.Any();
        }

        protected override void ExecuteInternal(object parameter)
        {
            AddExpression();
        }

        /// <summary>
        /// Add token to the label editor
        /// </summary>
        private void AddExpression()
        {
            // Copied into a local because it is cleared after the first replacement; the field
            // keeps its setting for the next execution.
            var supportDragAndDropReplace = this.supportDragDropReplace;
            // Repeats the CanExecute check because Execute can be invoked without it.
            if (model.SelectedLabelTypeValues == null || !model.SelectedLabelTypeValues.Any())
            {
                return;
            }

            int selectionStart = model.LabelExpressionSelectionStart;
            int selectionLength = model.LabelExpressionSelectionLength;
            LabelInsertionValidationResult insertionValidationResult =
                LabelExpressionValidator.ValidateInsertionPoint(
                    model.LabelExpressionText,
                    selectionStart,
                    selectionLength);
            // An invalid point moves the caret to the validated start and drops the selection, so
            // the insert below goes there rather than over the old selection.
            if (!insertionValidationResult.IsValidInsertionPoint)
            {
                model.LabelExpressionSelectionStart = insertionValidationResult.ValidatedSelectionStart;
                model.LabelExpressionSelectionLength = 0;
            }

            foreach (var labelValue in
                model.SelectedLabelTypeValues.Select(l => l.DisplayText))
            {
                if (!String.IsNullOrEmpty(labelValue))
                {
                    // A null expression is treated as empty so the Insert and Substring calls
                    // below have a string to work on.
                    if (model.LabelExpressionText == null)
                    {
                        model.LabelExpressionText = String.Empty;
                        model.LabelExpressionSelectionLength = 0;
                    }

                    if (supportDragAndDropReplace && insertionValidationResult.ValidatedSelectionLength > 0)
                    {
                        model.LabelExpressionSelectionStart = insertionValidationResult.ValidatedSelectionStart;
                        model.LabelExpressionSelectionLength = insertionValidationResult.ValidatedSelectionLength;

                        // paste-over-existing-text: Metric entity has slightly different behavior. Don't remove extra space 
                        if (!String.IsNullOrEmpty(model.LabelExpressionSelectedText))
                        {
                            // Replacement goes through the model's selected-text setter; unlike
                            // the other branches, no trailing space is added here.
                            model.LabelExpressionSelectedText = labelValue;
                        }
                        else
                        {
                            // With no selected text, the range is cut out by hand and the value
                            // plus a space is inserted at its start. Example: "abc def", start 4,
                            // length 3 becomes "abc ", then inserting "X " at 4 gives "abc X ".
                            model.LabelExpressionText = 
                                model.LabelExpressionText.Substring(0, model.LabelExpressionSelectionStart)
                                + model.LabelExpressionText.Substring(
                                    model.LabelExpressionSelectionStart + model.LabelExpressionSelectionLength);
                            model.LabelExpressionText = model.LabelExpressionText.Insert(
                                Math.Max(0, model.LabelExpressionSelectionStart), labelValue + Space);
                        }

                        // support case that select multiple value, here only allow select the first value to replace if user select multiple values from list box.
                        supportDragAndDropReplace = false;
                    }
                    else
                    {
                        model.LabelExpressionText = model.LabelExpressionText.Insert(
                            Math.Max(0, model.LabelExpressionSelectionStart), labelValue + Space);
                    }

                    // Advances past the value and its space. Example: caret 0, inserting "Amount"
                    // (6 chars) leaves the caret at 7, so the next value follows the space.
                    model.LabelExpressionSelectionStart += labelValue.Length + 1;
                }
            }
        }
    }
}
