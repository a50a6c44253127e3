using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Methods for validating HSL label expressions with partial HSL formulas and placeholders
    /// </summary>
    internal static class LabelExpressionValidator
    {
        /// <summary>
        /// The character/token that HSL formulas end with
        /// </summary>
        public const char LabelTokenEnd = '}';

        /// <summary>
        /// The character/token that HSL formulas start with
        /// </summary>
        public const char LabelTokenStart = '{';

        /// <summary>
        /// Validate if a selection is a valid insertion point inside partial HSL tokens while trying to author labels in a label text box.
        /// </summary>
        /// <param name="labelExpression">The label expression to validate the insertion point in</param>
        /// <param name="start">The selection start point</param>
        public static LabelInsertionValidationResult ValidateInsertionPoint(string labelExpression, int start)
        {
            // A zero-length selection checks only the caret position.
            return ValidateInsertionPoint(labelExpression, start, 0);
        }

        /// <summary>
        /// Validate if a selection is a valid insertion point inside partial HSL tokens while trying to author labels in a label text box.
        /// </summary>
        /// <param name="labelExpression">The label expression to validate the insertion point in</param>
        /// <param name="start">The selection start point</param>
        /// <param name="length">The length of the selection</param>
        /// <remarks>
        /// Discovers if the suggested label expression start insertion point in the existing label expression falls inside a partial HSL formula token. If it does, then
        /// the insertion point must be moved either forward or backwards outside of the partial token. Otherwise the label expression will then be invalid once the insertion of
        /// additional HSL formula expression text occurs.
        /// 
        /// Since bracketed formulas are fairly simple in terms of there not being a mix of nested expressions with possible overlapping start/end token characters '{' and '}',
        /// it is fairly simple to find the starting and ending HSL token around or behind a potential insertion point to move the insertion point to.
        /// </remarks>
        public static LabelInsertionValidationResult ValidateInsertionPoint(string labelExpression, int start, int length)
        {
            // protect against an empty label expression in the text box, it is always valid to set the label expression to just the text of the inserted formula.
            if (string.IsNullOrEmpty(labelExpression))
            {
                return new LabelInsertionValidationResult(0, 0, true);
            }

            // Keep track of where the beginning token closest behind the insertion point, if any, is
            var foundStart = false;

            // Keep track of where the ending token closest ahead of the insertion point, if any, is
            var foundEnd = false;

            // The index of the beginning HSL token
            var startIndex = 0;

            // The index of the ending HSL token
            var endIndex = 0;

            // Find the index of the beginning and ending label tokens within the proposed insertion area defined by the start and length paremeters.
            // This will tell us whether we are in a invalid inserton point and how to move the insertion point and selection length forward or backwards if it does.
            var i = start;         

            // Only need to do the more expensive validation of what is inside the brackets if it is possibble that they exist
            // given a start of 0 or 1 which means that it would be invalid to have an end brackets somewhere
            // going forward.
            if ((start == 0 && length == 0) || (i + 1 > labelExpression.Length))
            {
                return new LabelInsertionValidationResult(Math.Min(start, labelExpression.Length),
                    Math.Min(length, labelExpression.Length), true);
            }

            // A '{' at the caret is examined by scanning backward to index 0.
            if (labelExpression[i] == LabelExpressionValidator.LabelTokenStart)
            {
                foundStart = true;
                startIndex = i;

                // This may be a valid place for an insert, but we want to first make sure that it
                // is not preceeded by an ending token '}' or another starting token '{' first.
                for (var j = startIndex - 1; j >= 0; j--)
                {
                    // A '}' found before any '{' means the caret is between tokens, so the caret
                    // position stands.
                    if (labelExpression[j] == LabelExpressionValidator.LabelTokenEnd)
                    {
                        return new LabelInsertionValidationResult(Math.Min(start, labelExpression.Length),
                            Math.Min(length, labelExpression.Length), true);
                    }

                    // We are already inside a HSL label token '}' and trying to insert at the beginning of the expression
                    // For example, {Dataset$.............|.}
                    if (labelExpression[j] == LabelExpressionValidator.LabelTokenStart)
                    {
                        // Move the expression insert point one charater after the first '{', 
                        // example {Dataset$..........|...}
                        return new LabelInsertionValidationResult(j + 1, length, false);
                    }
                }
            }

            // A '}' exactly at the caret marks the token end just behind it.
            if (i > 0 && labelExpression[i] == LabelExpressionValidator.LabelTokenEnd)
            {
                foundEnd = true;
                endIndex = i - 1;
            }

            // If we didn't find the end character token ahead, then look behind in case we are
            // trying to insert in the middle of an HSL token but at the ending character token suggested by the client(formula editor).
            // In this case, we want to insert just before the ending token and not after it like we might try to suggest.
            if (!foundEnd)
            {
                // The forward scan stops at a new '{' when no start was found, so the end of a
                // later token is not used.
                for (var j = i; j < labelExpression.Length; j++)
                {
                    // We do not want to find the ending if it is beyond the end of the current
                    // HSL token.
                    if (!foundStart && labelExpression[j] == LabelExpressionValidator.LabelTokenStart)
                    {
                        break;
                    }

                    if (labelExpression[j] == LabelExpressionValidator.LabelTokenEnd)
                    {
                        foundEnd = true;
                        endIndex = j;
                        break;
                    }
                }
            }

            // If there is an HSL ending token start, but no starting token found, then
            // still consider this a failure if one does not exist in the start selected.
            if (foundEnd && !foundStart)
            {
                // Scans back from the caret to pair the found end with its opening brace.
                for (var z = i; z >= 0; z--)
                {
                    if (labelExpression[z] == LabelExpressionValidator.LabelTokenStart)
                    {
                        foundStart = true;
                        startIndex = z;
                        break;
                    }
                }
            }

            return LabelExpressionValidator.GetLabelInsertionValidationResult(labelExpression, start, length,
                foundStart, foundEnd, startIndex, endIndex);
        }

        private static LabelInsertionValidationResult GetLabelInsertionValidationResult(string expressionText,
            int start, int length, bool foundStart, bool foundEnd, int startIndex, int endIndex)
        {
            var validStart = start;
            var validLength = 0;

            // An open token with no closing brace is treated as closed, so the selection still
            // reaches to its end.
            if (foundStart && !foundEnd)
            {
                // Continue processing as though there was actually an ending token, the for loop below will
                // progress just fine.
                foundEnd = true;
            }
            else if (!foundStart && !foundEnd)
            {
                // Look for either of the start or end characters ahead and adjust the selection length so
                // that it stays within the current label '{}' area.  If no such characters exist, just return the start and length as is.
                validStart = start;
                // IndexOfAny searches only the selected range; subtracting the start turns the
                // result into an offset, and a miss gives a negative value. Example: start 3,
                // length 5, a brace at index 5 gives length 2.
                var foundCharIndex = expressionText.IndexOfAny(new[] { LabelExpressionValidator.LabelTokenStart, LabelExpressionValidator.LabelTokenEnd },
                    validStart, length) - validStart;
                validLength = foundCharIndex >= 0 ? Math.Min(length, foundCharIndex) : length;
            }
            else
            {
                // Both a starting token and ending token have been found.  We need to handle 2 cases, one where the suggested start and length
                // are in a valid location currently, and one where they are not and we need to find one that is.

                // Here the suggested insert start index is valid, we just need to adjust the start point and length if the length + start overflows the
                // the ending token found.
                validStart = startIndex;
                // foundStart is always true in this branch, so the selection always covers
                // startIndex through endIndex inclusive.
                if (foundStart)
                {
                    // If the start was found first, then we want to go to the end of the ending token to insert there in our label
                    // example {Dataset$.............Actual|[} should become {Dataset$.............Actual[}|
                    // example {Dataset$.............|[} should become {Dataset$.............[|}
                    validLength = endIndex - startIndex + 1;
                }
                else
                {
                    // Here, the starting token was found second, so go to just before the starting token is reached
                    // example {Dataset$.........Actu|[al} should become {Dataset$.........Actu[|al}
                    validLength = endIndex - startIndex;
                }
            }

            // The result is valid only when no opening brace surrounds the caret.
            return new LabelInsertionValidationResult(validStart, validLength, !foundStart);
        }
    }
}
