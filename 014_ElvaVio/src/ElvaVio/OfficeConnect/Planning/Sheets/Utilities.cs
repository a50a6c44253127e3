/*
 * Static helpers for the planning sheets: regex cleanup of account, plan and level ids, a
 * slot-to-column map, message boxes, and checks that turn server responses into error text.
 * CheckResponseIsError reads an XML response and takes the error under output first, then the
 * message elements. CheckResponseForError applies the same rules to a Response object. Both
 * message readers throw for authentication failures, and text containing the Excel API error key
 * is replaced by the generic error message. The remaining helpers map legacy time ids and collect
 * instance codes from a tree of instances.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Planning.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Instance = ElvaVio.Common.Instance;
using Message = ElvaVio.Planning.Client.Message;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public static class Utilities
    {
        public const string AccountIDPrefix = "A";
        public const string PlanIDPrefix = "P";
        /// <summary>
        /// Matches exponent notation such as "-1.5E+38" anywhere in the string, because the pattern
        /// is not anchored. "1e5" does not match: E must be uppercase and followed by a sign.
        /// </summary>
        private static readonly Regex maxFloatRegex = new Regex("[-]{0,1}[0-9]([.][0-9]+)*[E][+-][0-9]+", RegexOptions.Compiled);
        private static readonly Regex removeIdPrefixesRegex = new Regex("[-]{0,1}[\\d,]+", RegexOptions.Compiled);
        private static readonly Regex removeNonNumericsRegex = new Regex("([^\\-\\d,])*(-?)([^\\d,]?)(\\d+,?)", RegexOptions.Compiled);
        private static readonly Regex findConsecutiveDigitsAndCommasRegex = new Regex("[\\d,]+", RegexOptions.Compiled);
        private static readonly Regex stripAccountIdPrefixesForCubeSheetsRegex = new Regex("[-]{0,1}[0-9,DP]+", RegexOptions.Compiled);
        private const string ExcelApiError = "Excel API Error";

        /// <summary>
        /// Returns the first run of an optional minus followed by digits, commas, D or P. For
        /// example " A-12D " gives "-12D" and "A123" gives "123". With no match the result is an
        /// empty string, and blank input gives null.
        /// </summary>
        public static string StripAccountIdPrefixesForCubeSheets(string accountId)
        {
            if (!string.IsNullOrWhiteSpace(accountId))
            {
                return stripAccountIdPrefixesForCubeSheetsRegex.Match(accountId.Trim())?.Value;
            }

            return null;
        }

        /// <summary>
        /// When the level ends with the uncategorized marker, everything from the marker's last
        /// occurrence is cut and the rest is trimmed. Other levels come back unchanged.
        /// </summary>
        public static string TrimOnlyLevel(string level)
        {
            if (string.IsNullOrEmpty(level))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(level));
            }

            if (level.EndsWith(Strings.UncategorizedLevelIdentifier, StringComparison.Ordinal))
            {
                level = level.Substring(0, level.LastIndexOf(Strings.UncategorizedLevelIdentifier, StringComparison.Ordinal)).Trim();
            }

            return level;
        }

        /// <summary>
        /// Returns the first run of an optional minus followed by digits and commas: "A-12,3" gives
        /// "-12,3".
        /// </summary>
        public static string RemoveIdPrefixes(string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                return removeIdPrefixesRegex.Match(input.Trim())?.Value;
            }

            return null;
        }

        /// <summary>
        /// Each match drops the non-numeric text before a digit run, plus one character between a
        /// minus and the digits. It keeps the minus ($2) and the digits with one trailing comma
        /// ($4). "A-B12,34" becomes "-12," and then "34", giving "-12,34". Text after the last
        /// digit run is not matched and stays.
        /// </summary>
        public static string RemoveNonNumerics(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                return removeNonNumericsRegex.Replace(input.Trim(), "$2$4");
            }

            return null;
        }

        /// <summary>
        /// Works like RemoveIdPrefixes but ignores a minus, so "A-12" gives "12".
        /// </summary>
        public static string FindConsecutiveDigitsAndCommas(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                return findConsecutiveDigitsAndCommasRegex.Match(input.Trim())?.Value;
            }

            return null;
        }
        public static bool checkMaxFloat(string number)
        {
            Match m = maxFloatRegex.Match(number);
            return (m.Success == true);
        }

        /// <summary>
        /// Keeps numeric characters, and a minus only in the first position: "-R12" gives "-12",
        /// while "R-12" gives "12".
        /// </summary>
        public static string stripNonDigitsFromIDVal(string idVal)
        {
            var onlyDigits = idVal.Where((c, index) => char.IsNumber(c) || (index == 0 && IsNegativeSign(c)));

            return onlyDigits.IsNullOrEmpty() ? string.Empty : new string(onlyDigits.ToArray());
        }

        private static bool IsNegativeSign(this char c)
        {
            return string.Equals(c.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture.NumberFormat.NegativeSign, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the text between the first CDATA opener and the first "]]&gt;"; 9 is the length
        /// of "&lt;![CDATA[". For "x&lt;![CDATA[ab]]&gt;" the start is 1 and the end 12, giving
        /// Substring(10, 2) = "ab". The result is empty when the opener is absent or starts at
        /// index 0.
        /// </summary>
        public static string carveCDATA(string cdata)
        {
            if (cdata == null)
            {
                throw new ArgumentNullException("cdata");
            }

            string val = "";

            int cdataStart = cdata.IndexOf("<![CDATA[", StringComparison.CurrentCulture);
            if (cdataStart > 0)
            {
                int cdataEnd = cdata.IndexOf("]]>", StringComparison.CurrentCulture);
                val = cdata.Substring(cdataStart + 9, cdataEnd - cdataStart - 9);
            }

            return val;
        }

        /// <summary>
        /// Appends five spaces per level, so level 2 gives ten. Zero or a negative level gives an
        /// empty string.
        /// </summary>
        public static string getPadding(int level)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < level; ++i)
            {
                sb.Append("     ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Walks 20 groups of 4 runs of 3 slot numbers, skipping one slot number after each run and
        /// one more after each group. Mapped slots get consecutive columns: slots 0-2 go to columns
        /// 0-2, slot 3 is skipped, and slots 4-6 go to columns 3-5. After slots 12-14, numbers 15
        /// and 16 are skipped, so slot 17 becomes column 12. That gives 240 mapped slots. Skipped
        /// slots have no entry, and columnToTSMap holds the inverse.
        /// </summary>
        public static void mapTimeslots(out Dictionary<int, int> slotToColumnMap, out Dictionary<int, int> columnToTSMap)
        {
            slotToColumnMap = new Dictionary<int, int>();
            columnToTSMap = new Dictionary<int, int>();
            int hoursAdded = 0;
            int qHoursAdded = 0;

            int i = 0;
            int slot = 0;
            for (; i < 20; ++i)
            {
                for (int j = 1; j <= 4; ++j)
                {

                    for (int k = 0; k < 3; ++k)
                    {
                        slotToColumnMap.Add(slot, slot - hoursAdded - qHoursAdded);

                        if (!columnToTSMap.ContainsKey(slot - hoursAdded - qHoursAdded))
                        {
                            columnToTSMap.Add(slot - hoursAdded - qHoursAdded, slot);
                        }
                        slot++;
                    }

                    slot++;
                    ++qHoursAdded;
                }
                slot++;
                ++hoursAdded;
            }
        }

        /// <summary>
        /// Shows the message with an error icon and returns it, so a caller can display and return
        /// the text in one expression.
        /// </summary>
        public static string standardErrorMsg(string msg)
        {
            ApplicationMessageBox.Show(msg, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return msg;
        }

        /// <summary>
        /// The values are passed as the format arguments. A placeholder beyond their count makes
        /// string.Format throw FormatException.
        /// </summary>
        public static string standardErrorMsg(string format, params string[] values)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException("Format cannot be null or empty", nameof(format));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return standardErrorMsg(string.Format(CultureInfo.CurrentCulture, format, values));
        }

        public static string standardWarningMsg(string msg)
        {
            ApplicationMessageBox.Show(msg, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return msg;
        }

        public static string standardOKMsg(string msg)
        {
            ApplicationMessageBox.Show(msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return msg;
        }

        /// <summary>
        /// No is the default button. Only an explicit Yes returns true.
        /// </summary>
        public static bool yesNoWarnBox(string msg)
        {
            var result = ApplicationMessageBox.Show(msg, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            return result == DialogResult.Yes;
        }
        /// <summary>
        /// Returns empty text for a successful response and the generic message for empty input.
        /// </summary>
        public static string CheckResponseIsError(string xmlDocument)
        {
            if (string.IsNullOrEmpty(xmlDocument))
            {
                return Strings.GenericErrorMessage;
            }

            XmlDocument xmlMessages = new XmlDocument();
            xmlMessages.XmlResolver = null;
            xmlMessages.LoadXml(xmlDocument);
            XmlElement responseElement = xmlMessages.DocumentElement;
            // A root without a success attribute yields an empty string here, which
            // XmlConvert.ToBoolean rejects with FormatException.
            if (responseElement == null || XmlConvert.ToBoolean(responseElement.GetAttribute("success")))
            {
                return string.Empty;
            }

            // An error under output takes precedence over the message elements, which are searched
            // across the whole document.
            string outputErrorMessage = CheckReponseOutput(responseElement["output"]);
            if (!string.IsNullOrEmpty(outputErrorMessage))
            {
                return outputErrorMessage;
            }

            string messagesErrorMessage = CheckResponseMessages(xmlMessages.GetElementsByTagName("message"));
            if (!string.IsNullOrEmpty(messagesErrorMessage))
            {
                // Any text containing the Excel API error key is replaced in full by the generic
                // message, even when other messages were joined into it.
                return messagesErrorMessage.Contains(ExcelApiError) ? Strings.GenericErrorMessage : messagesErrorMessage;
            }
            
            return string.Empty;
        }

        public static string CheckResponseForError(Response response)
        {
            // A null response counts as success.
            if (response == null || response.Success)
            {
                return string.Empty;
            }

            string messagesErrorMessage = CheckResponseMessages(response.Messages);
 
            if (!string.IsNullOrEmpty(messagesErrorMessage))
            {
                return messagesErrorMessage.Contains(ExcelApiError) ? Strings.GenericErrorMessage : messagesErrorMessage;
            }

            return string.Empty;
        }

        private static string CheckReponseOutput(XmlElement output)
        {
            if (output == null)
            {
                return null;
            }

            XmlElement errorElement = XmlUtilities.gotoFirstElmentByName(output, "error");

            return errorElement == null ? null : XmlUtilities.getText(errorElement);
        }

        /// <summary>
        /// Joins the text of every message, each followed by a space, so the result ends in a
        /// space. Authentication failures and check-box column errors throw instead, and the text
        /// gathered so far is lost. A message without a key attribute falls to the default case.
        /// </summary>
        private static string CheckResponseMessages(XmlNodeList messages)
        {
            if (messages == null || messages.Count == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            foreach (XmlNode message in messages)
            {
                switch (message.Attributes?["key"]?.Value)
                {
                    case "error-authentication-failure":
                        throw new CredentialValidationException();

                    case "Compare Versions Error":
                        sb.Append(Strings.SourceAndReferenceVersionsHaveDifferentTime);
                        break;

                    case "check-box-column-error":
                        throw new PlanningClientException("check-box-column-error", Strings.CheckBoxInvalidCellChangeMessage);

                    default:
                        sb.Append(message.InnerText);
                        break;
                }

                sb.Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Applies the same rules to Message objects and adds the size-limit message. For the Excel
        /// API error key, empty text is replaced by the key itself, so the caller's Contains check
        /// still finds it and substitutes the generic message.
        /// </summary>
        private static string CheckResponseMessages(IEnumerable<Message> messages)
        {
            if (messages.IsNullOrEmpty())
            {
                return null;
            }

            var sb = new StringBuilder();

            foreach(var message in messages)
            {
                switch (message.Key)
                {
                    case "error-authentication-failure":
                        throw new CredentialValidationException();

                    case "Compare Versions Error":
                        sb.Append(Strings.SourceAndReferenceVersionsHaveDifferentTime);
                        break;

                    case "maximum-size-exceeded":
                        sb.Append(Strings.MaximumCellsExceeded);
                        break;

                    case ExcelApiError:
                        if(string.IsNullOrEmpty(message.Text))
                        {
                            sb.Append(message.Key);
                        }
                        else
                        {
                            sb.Append(message.Text);
                        }
                        break;

                    default:
                        sb.Append(message.Text);
                        break;
                }
                sb.Append(' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Translates a legacy time id through the map and keeps an "I" prefix. With {"42": 7},
        /// "i42" gives "I7" and "42" gives "7"; an unknown id gives null. A null or empty map, or a
        /// null or empty id, throws.
        /// </summary>
        public static string GetNewTimeId(IDictionary<string, int> legacyTimeMap, string oldTimeId)
        {
            if (legacyTimeMap.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(legacyTimeMap));
            }

            if (string.IsNullOrEmpty(oldTimeId))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(oldTimeId));
            }

            bool isOverride = false;
            string timeId;

            if (oldTimeId.StartsWith("I", StringComparison.OrdinalIgnoreCase))
            {
                isOverride = true;
                timeId = oldTimeId.Substring("I".Length);
            }
            else
            {
                timeId = oldTimeId;
            }

            if (legacyTimeMap.TryGetValue(timeId, out var newTimeId))
            {
                return isOverride
                    ? $"I{newTimeId.ToString(CultureInfo.InvariantCulture)}"
                    : $"{newTimeId.ToString(CultureInfo.InvariantCulture)}";
            }

            return null;
        }

        /// <summary>
        /// When either sequence is null or empty, the workbook codes are returned as given.
        /// Otherwise codes found anywhere in the user's instance tree are removed, and Except also
        /// drops duplicate workbook codes.
        /// </summary>
        public static IEnumerable<string> GetDifferentPlanningInstances(IEnumerable<string> workbookInstanceCodes, IEnumerable<Instance> userInstances)
        {
            return userInstances.IsNullOrEmpty() || workbookInstanceCodes.IsNullOrEmpty()
                ? workbookInstanceCodes
                : workbookInstanceCodes.Except(GetAllInstanceCodes(userInstances));
        }

        /// <summary>
        /// Yields each instance's code before its children's codes, depth first. As an iterator, it
        /// checks for null only when enumeration starts, not at the call.
        /// </summary>
        public static IEnumerable<string> GetAllInstanceCodes(IEnumerable<Instance> instances)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach(var instance in instances)
            {
                yield return instance.GetInstanceCode();

                if(instance.Children?.Any() ?? false)
                {
                    foreach (var code in GetAllInstanceCodes(instance.Children))
                    {
                        yield return code;
                    }
                }
            }
        }
    }
}
