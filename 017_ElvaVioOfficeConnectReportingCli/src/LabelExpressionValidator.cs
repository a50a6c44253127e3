using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Validation for Label Expressions on a workbook definition.
    /// </summary>
    public static class LabelExpressionValidator
    {
        /// <summary>
        /// The label expression token start character.
        /// </summary>
        public const char LabelTokenStart = '{';

        /// <summary>
        /// The label expression token end character.
        /// </summary>
        public const char LabelTokenEnd = '}';

        /// <summary>
        /// Returns the correct insertion point and length for a Label Token.
        /// </summary>
        /// <param name="labelExpression">A string representing the label expression.</param>
        /// <param name="start">The start location for where a Label Token is to be inserted.</param>
        /// <returns>
        /// A position and lengthtuple to specify the insertion point for a Label Token.
        /// </returns>
        public static LabelInsertionValidationResult ValidateInsertionPoint(string labelExpression, int start)
        {
            return ValidateInsertionPoint(labelExpression, start, 0);
        }

        /// <summary>
        /// Returns the correct insertion point and length for a Label Token.
        /// </summary>
        /// <param name="labelExpression">A string representing the label expression.</param>
        /// <param name="start">The start location for where a Label Token is to be inserted.</param>
        /// <param name="length">The total length of the current expression.</param>
        /// <returns>
        /// A position and length tuple to specify the insertion point for a Label Token.
        /// </returns>
        public static LabelInsertionValidationResult ValidateInsertionPoint(string labelExpression, int start, int length)
        {
            // A null or empty expression has no tokens, so insertion is allowed at position 0 with
            // length 0.
            if (string.IsNullOrEmpty(labelExpression))
            {
                return new LabelInsertionValidationResult(0, 0, true);
            }

            bool hasStart = false;
            bool hasEnd = false;
            int startIndex = 0;
            int endIndex = 0;

            var adjustedStart = start;

            // A caret at the very start with no selection, or at or past the end, is accepted as
            // is, with both values clamped to the text length.
            if ((start == 0 && length == 0) || (adjustedStart + 1 > labelExpression.Length))
            {
                return new LabelInsertionValidationResult(Math.Min(start, labelExpression.Length), Math.Min(length, labelExpression.Length), true);
            }

            // A caret on an opening brace is inside a token unless an earlier closing brace comes
            // first in the backward scan.
            if (labelExpression[adjustedStart] == LabelTokenStart)
            {
                hasStart = true;
                startIndex = adjustedStart;

                for (int startInstanceCount = startIndex - 1; startInstanceCount >= 0; startInstanceCount--)
                {
                    if (labelExpression[startInstanceCount] == LabelTokenEnd)
                    {
                        return new LabelInsertionValidationResult(Math.Min(start, labelExpression.Length), Math.Min(length, labelExpression.Length), true);
                    }
                    else if (labelExpression[startInstanceCount] == LabelTokenStart)
                    {
                        // The insertion point moves one character after the earlier brace.
                        return new LabelInsertionValidationResult(startInstanceCount + 1, length, false);
                    }
                }
            }

            // A caret on a closing brace marks the token end; index 0 is excluded so a leading
            // brace is not read as an end.
            if (adjustedStart > 0 && labelExpression[adjustedStart] == LabelTokenEnd)
            {
                hasEnd = true;
                endIndex = adjustedStart - 1;
            }

            // Search forward first
            if (!hasEnd)
            {
                for (int count = adjustedStart; count < labelExpression.Length; count++)
                {
                    // Outside a token, reaching another opening brace first means the caret sits
                    // in plain text, so the scan stops.
                    if (!hasStart && labelExpression[count] == LabelTokenStart)
                    {
                        break;
                    }

                    if (labelExpression[count] == LabelTokenEnd)
                    {
                        hasEnd = true;
                        endIndex = count;
                        break;
                    }
                }
            }

            // Search backward second
            if (hasEnd && !hasStart)
            {
                // Having found an end, walk back from the caret to the nearest opening brace to
                // get the token start.
                for (int startInstanceCount = adjustedStart; startInstanceCount >= 0; startInstanceCount--)
                {
                    if (labelExpression[startInstanceCount] == LabelTokenStart)
                    {
                        hasStart = true;
                        startIndex = startInstanceCount;
                        break;
                    }
                }
            }

            return GetLabelInsertionValidationResult(labelExpression, start, length, hasStart, hasEnd, startIndex, endIndex);
        }

        /// <summary>
        /// Validates and returns a list of invalid or duplicate tokens found in the label expression.
        /// If the lable expression is valid, this method will return an empty list.
        /// </summary>
        /// <param name="labelExpression">The label expression.</param>
        /// <param name="definitions">The list of valid tokens.</param>
        /// <returns>
        /// A list duplicate or invalid labels.
        /// </returns>
        /// <exception cref="System.ArgumentException"><paramref name="definitions"/> cannot be null or empty.<paramref name="definitions"/>.</exception>
        public static IEnumerable<string> ValidateLabelExpression(string labelExpression, IEnumerable<string> definitions)
        {
            // An empty definition list is rejected even when the expression holds no tokens.
            Throw.IfNullOrEmpty(definitions, nameof(definitions));

            var invalidExpressions = new List<string>();
            if (string.IsNullOrWhiteSpace(labelExpression))
            {
                return Array.Empty<string>();
            }

            var hashedDefinitions = new HashSet<string>(definitions);
            char[] tokens = { LabelTokenStart, LabelTokenEnd };
            // Text without any brace has nothing to check.
            if (labelExpression.IndexOfAny(tokens) < 0)
            {
                return Array.Empty<string>();
            }

            string[] lines = labelExpression.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            // Matches lines made only of braces and whitespace, such as "{}" or " }} ", which are
            // not reported as bad tokens.
            var reEmpty = new Regex("^(\\s*[" + LabelTokenStart + LabelTokenEnd + "]+\\s*)+$");
            foreach (string line in lines)
            {
                // A line with no brace has nothing to check.
                if (line.IndexOfAny(tokens) < 0)
                {
                    continue;
                }

                bool clearCurrentToken = true;
                string currentToken = string.Empty;
                string currentStaticToken = string.Empty;

                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];

                    if (c == LabelTokenStart)
                    {
                        // A new opening brace while a token is open reports the unfinished token,
                        // unless it is empty braces or a lone brace.
                        if (!clearCurrentToken)
                        {
                            if (!reEmpty.IsMatch(currentToken) && currentToken.Length > 1)
                            {
                                invalidExpressions.Add(currentToken);
                            }

                            currentToken = c.ToString();
                        }
                        else
                        {
                            currentToken += c.ToString();
                        }

                        clearCurrentToken = false;
                    }
                    else if (c == LabelTokenEnd)
                    {
                        if (!clearCurrentToken)
                        {
                            currentToken += c.ToString();

                            // Only the complete text between braces, braces included, is compared
                            // with the definitions, e.g. "{Name}".
                            if (!hashedDefinitions.Contains(currentToken))
                            {
                                invalidExpressions.Add(currentToken);
                            }
                        }
                        else
                        {
                            // A closing brace with no open token collects the plain text before it
                            // as a stray fragment.
                            currentStaticToken += c.ToString();
                            if (!reEmpty.IsMatch(currentStaticToken))
                            {
                                invalidExpressions.Add(currentStaticToken);
                            }
                        }

                        // With no brace left on the line, the rest is plain text and the line is
                        // done.
                        if (line.IndexOfAny(tokens, i + 1) < 0)
                        {
                            break;
                        }
                        currentStaticToken = string.Empty;
                        currentToken = string.Empty;
                        clearCurrentToken = true;
                    }
                    else
                    {
                        if (!clearCurrentToken)
                        {
                            // An open token with no later brace can never close, so the rest of
                            // the line is reported as one bad token.
                            if (line.IndexOfAny(tokens, i + 1) < 0)
                            {
                                currentToken += line.Substring(i);
                                invalidExpressions.Add(currentToken);
                                break;
                            }

                            currentToken += c.ToString();
                        }
                        else
                        {
                            currentStaticToken += c.ToString();
                        }
                    }

                    // A token still open at the end of the line is reported.
                    if (i == line.Length - 1 && !string.IsNullOrWhiteSpace(currentToken))
                    {
                        invalidExpressions.Add(currentToken);
                    }
                }
            }

            return invalidExpressions;
        }

        private static LabelInsertionValidationResult GetLabelInsertionValidationResult(string expressionText, int start, int length, bool foundStart, bool foundEnd, int startIndex, int endIndex)
        {
            var adjustedStart = start;
            var adjustedLength = 0;

            // A start without an end is treated as a found token, so the result is marked invalid
            // with length 0 at the caret.
            if (foundStart && !foundEnd)
            {
                foundEnd = true;
            }
            else if (!foundStart && !foundEnd)
            {
                adjustedStart = start;
                // Finds the first brace inside the selection; e.g. start 2, length 5 with a brace
                // at index 4 gives 2.
                var firstTokenEncountered = expressionText.IndexOfAny(new[] { LabelTokenStart, LabelTokenEnd }, adjustedStart, length) - adjustedStart;
                // The selection is shortened to stop before that brace, so an insertion never
                // overwrites part of a token.
                adjustedLength = firstTokenEncountered >= 0 ? Math.Min(length, firstTokenEncountered) : length;
            }
            else
            {
                adjustedStart = startIndex;
                // With a start, the length covers both braces; e.g. braces at 3 and 8 give length
                // 6.
                adjustedLength = foundStart ? endIndex - startIndex + 1 : endIndex - startIndex;
            }

            // The result is valid only when no opening brace was found.
            return new LabelInsertionValidationResult(adjustedStart, adjustedLength, !foundStart);
        }
    }
}
