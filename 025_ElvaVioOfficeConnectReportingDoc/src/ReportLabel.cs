using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents a label in a serialized report.
    /// </summary>
    [XmlRoot("label")]
    public class ReportLabel : IReportPartContent
    {
        /// <summary>
        /// Counts numbered tokens such as "{0}" that are not escaped; a "{" preceded by an odd run
        /// of braces is literal. For example "{{0}}" gives no match, while "{{{0}" gives one.
        /// </summary>
        private static readonly Regex tokenRegex = new Regex(
            @"(?<!\{)" +    // Look behind to ensure it isn't an escaped '{'
            @"(?>\{\{)*" +  // Repeat but don't capture escaped '{'
            @"\{\d" +       // Find a token '{#'
            @"(.*?)");
        private const char LabelTokenStart = '{';
        private const char LabelTokenEnd = '}';

        /// <inheritdoc/>
        public string ElementName => "label";

        /// <summary>
        /// The text of the (potentially tokenized) label.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// The tokenized text of the label.
        /// </summary>
        public string TokenizedText { get; private set; }

        /// <summary>
        /// The label definitions associated with the <see cref="TokenizedText"/>.
        /// </summary>
        public IEnumerable<LabelDefinition> LabelDefinitions { get; private set; }

        /// <summary>
        /// Create a new report label.
        /// </summary>
        /// <remarks>For internal use only. External clients should use <see cref="ReportLabel(string)"/>
        /// or <see cref="ReportLabel(string,IEnumerable{LabelDefinition})"/>.</remarks>
        public ReportLabel()
        {
            // Needed for IXmlSerializable
        }

        /// <summary>
        /// Create a new report label using the specified text.
        /// </summary>
        /// <param name="text">The label test.</param>
        public ReportLabel(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(text));
            }

            this.Text = text;
            // Plain text has no definitions, so the raw text is also the tokenized text.
            this.TokenizedText = text;
            this.LabelDefinitions = Enumerable.Empty<LabelDefinition>();
        }

        /// <summary>
        /// Create a new report label using the specified text and label definitions.
        /// </summary>
        /// <param name="text">The label test.</param>
        /// <param name="labelDefinitions">The label definitions.</param>
        public ReportLabel(string text, IEnumerable<LabelDefinition> labelDefinitions)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(text));
            }

            labelDefinitions = labelDefinitions ?? Enumerable.Empty<LabelDefinition>();

            MatchCollection matches = ReportLabel.tokenRegex.Matches(text);
            // Each numbered token needs one definition in order; for example "{0} of {1}" requires
            // exactly two definitions.
            if (matches.Count != labelDefinitions.Count())
            {
                throw new ArgumentException("The number of labels must match the number of tokens in the text.",
                    nameof(labelDefinitions));
            }

            this.Text = text;
            this.TokenizedText = text;
            this.LabelDefinitions = labelDefinitions;
        }

        /// <summary>
        /// Create a new report label.
        /// </summary>
        /// <param name="labelExpression">Contains a label name and/or replaceable tokens.</param>
        /// <param name="labelsLookup">Map from label name to a label definition.</param>
        /// <returns>The created label.</returns>
        /// <exception cref="LabelParsingException">Thrown when <paramref name="labelExpression"/> contains unknown labels.</exception>
        /// <remarks>
        /// <paramref name="labelExpression"/> may contain strings that are replaceable with labels in tokenized form
        /// i.e. string that are enclosed in '{}', for example: "Hello {some label name}!
        /// </remarks>
        public static ReportLabel CreateLabel(string labelExpression, IReadOnlyDictionary<string, LabelDefinition> labelsLookup)
        {
            return CreateLabel(labelExpression, labelsLookup, true);
        }

        /// <summary>
        /// Create a new report label.
        /// </summary>
        /// <param name="labelExpression">Contains a label name and/or replaceable tokens.</param>
        /// <param name="labelsLookup">Map from label name to a label definition.</param>
        /// <param name="treatUnknownsAsText">If true, unknown labels are treated as text and are included in the formatted result,
        /// otherwise parsing fails if an unknown label is encountered.</param>
        /// <returns>The created label.</returns>
        /// <remarks>
        /// <paramref name="labelExpression"/> may contain strings that are replaceable with labels in tokenized form
        /// i.e. string that are enclosed in '{}', for example: "Hello {some label name}."
        /// </remarks>
        public static ReportLabel CreateLabel(string labelExpression, IReadOnlyDictionary<string, LabelDefinition> labelsLookup, bool treatUnknownsAsText)
        {
            if (string.IsNullOrWhiteSpace(labelExpression))
            {
                throw new ArgumentException("Value can't be null or empty", nameof(labelExpression));
            }

            if (labelsLookup == null)
            {
                throw new ArgumentNullException(nameof(labelsLookup));
            }

            // splits the lines on VB.Net constant 'vbcrlf'
            var lines = labelExpression.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            var tokenizedLabelText = new StringBuilder();
            var labelDefinitions = new List<LabelDefinition>();

            // Tokens are numbered from 0 in the order they appear across all lines, and the
            // definitions list is kept in the same order.
            uint tokenCount = 0;
            var lineNumber = 0;
            foreach (var line in lines)
            {
                // if this isn't the first line, output separator
                if (lineNumber++ > 0)
                {
                    tokenizedLabelText.AppendLine();
                }

                var expression = line;
                // search for named tokens.
                // The code is structured to avoid scanning the expression many times.
                var index = expression.IndexOf(LabelTokenStart, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    // parse the string and format every label
                    while (expression.Length > 0)
                    {
                        index = expression.IndexOf(LabelTokenStart, StringComparison.OrdinalIgnoreCase);

                        // everything before the label is NOT a label so add as it is
                        if (index > 0)
                        {
                            tokenizedLabelText.Append(EscapeTags(expression.Substring(0, index)));
                        }

                        if (index == -1)
                        {
                            tokenizedLabelText.Append(EscapeTags(expression));
                            expression = string.Empty;
                        }
                        else
                        {
                            // found a token
                            var endIndex = expression.IndexOf(LabelTokenEnd, StringComparison.OrdinalIgnoreCase);

                            // The name must close after it opens; a "}" before the "{" makes the
                            // rest of the line plain text.
                            if (endIndex > index)
                            {
                                // The lookup key includes both braces, so "{Name}" is looked up,
                                // not "Name".
                                var label = expression.Substring(index, endIndex - index + 1);

                                if (!labelsLookup.TryGetValue(label, out var labelDefinition))
                                {
                                    if (!treatUnknownsAsText)
                                    {
                                        throw new LabelParsingException("Unknown labels found", label);
                                    }
                                    
                                    // Unknown names stay as literal text, with their braces
                                    // doubled so they are not read as tokens.
                                    tokenizedLabelText.Append(EscapeTags(label));
                                }
                                else
                                {
                                    tokenizedLabelText.Append(LabelTokenStart)
                                        .Append(tokenCount.ToString(CultureInfo.InvariantCulture))
                                        .Append(LabelTokenEnd);

                                    tokenCount++;
                                    labelDefinitions.Add(labelDefinition);
                                }

                                expression = expression.Substring(endIndex + 1);
                            }
                            else
                            {
                                // This text contains a non-matching end tag, 
                                // add the rest from the brace on as text.
                                tokenizedLabelText.Append(EscapeTags(expression.Substring(index)));
                                expression = string.Empty;
                            }
                        }
                    }
                }
                else if (expression.Length > 0)
                {
                    tokenizedLabelText.Append(EscapeTags(expression));
                }
            }

            // With no resolved labels the plain constructor is used, which skips the token count
            // check.
            return tokenCount > 0 ?
                new ReportLabel(tokenizedLabelText.ToString(), labelDefinitions) :
                new ReportLabel(tokenizedLabelText.ToString());
        }

        /// <summary>
        /// Escape the named labels for use as tokens. Tokens need to be escaped if literal because the '{}' 
        /// string literal values are hard-coded to be tokenizable by the current Tokenize function.
        /// </summary>
        /// <param name="text">String to escape tokens in.</param>
        /// <returns>Escaped text.</returns>
        private static string EscapeTags(string text)
        {
            // Literal braces are doubled so the token pattern and later formatting read them as
            // text, for example "a{b" becomes "a{{b".
            return text.Replace(LabelTokenStart.ToString(), $"{LabelTokenStart}{LabelTokenStart}", StringComparison.Ordinal)
                .Replace(LabelTokenEnd.ToString(), $"{LabelTokenEnd}{LabelTokenEnd}", StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public IReportPartContent DeepClone()
        {
            return new ReportLabel
            {
                TokenizedText = this.TokenizedText,
                Text = this.Text,
                LabelDefinitions = this.LabelDefinitions
            };
        }

        /// <inheritdoc />
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <inheritdoc />
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // An empty element is skipped whole, which leaves the text and definitions unset.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // move past whitespace
            reader.MoveToContent();

            var labelDefinitions = new List<LabelDefinition>();

            while ((reader.NodeType != XmlNodeType.EndElement) && (reader.NodeType != XmlNodeType.None))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "labelDefinition":
                            {
                                LabelDefinition labelDefinition;
                                // The type attribute picks the concrete definition; unknown types
                                // are skipped without adding an entry, and continue goes on with
                                // the next node.
                                switch (reader.GetAttributeValue<LabelType>("type"))
                                {
                                    case LabelType.ReportElement:
                                        labelDefinition = new ReportElementLabelDefinition();
                                        break;
                                    case LabelType.System:
                                        labelDefinition = new SystemLabelDefinition();
                                        break;
                                    case LabelType.Instance:
                                        labelDefinition = new InstanceLabelDefinition();
                                        break;
                                    default:
                                        reader.Skip();
                                        continue;
                                }

                                labelDefinition.ReadXml(reader);
                                labelDefinitions.Add(labelDefinition);
                                break;
                            }

                        case "text":
                            var text = reader.ReadElementString();
                            this.Text = text;
                            // Stored text is already tokenized, so both properties get the same
                            // value.
                            this.TokenizedText = text;
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }

                // move past whitespace
                reader.MoveToContent();
            }

            reader.ReadEndElement();

            this.LabelDefinitions = labelDefinitions;
        }

        /// <inheritdoc />
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (!string.IsNullOrEmpty(this.TokenizedText))
            {
                writer.WriteElementString("text", this.TokenizedText);
            }

            if (this.LabelDefinitions != null)
            {
                foreach (var labelDefinition in this.LabelDefinitions)
                {
                    writer.WriteStartElement("labelDefinition");
                    // The type is written as its integer value, which ReadXml maps back to a
                    // definition class.
                    writer.WriteAttributeString("type", XmlConvert.ToString((int)labelDefinition.LabelType));
                    labelDefinition.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Create a new report label from the specified xml reader.
        /// </summary>
        /// <param name="reader">Reader to read xml from.</param>
        /// <returns>The new report label.</returns>
        public static ReportLabel ReadFrom(XmlReader reader)
        {
            var label = new ReportLabel();
            label.ReadXml(reader);
            return label;
        }
    }
}
