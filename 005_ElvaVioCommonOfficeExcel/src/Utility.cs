using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ElvaVio.Common.Spreadsheet;
using Microsoft.Office.Interop.Excel;

// Hide visual studio warnings: this is helper library, not intended to be consumed by external developers.
#pragma warning disable CS1591

namespace ElvaVio.Common.Office.Excel
{
    public static class Utility
    {
        /// <summary>
        /// These are the 16 leading bytes of a compound binary file; only this prefix is compared.
        /// </summary>
        private static readonly byte[] compoundBinaryFileHeader = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        public static bool IsExcelBinaryFile(String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(Strings.ValueCantBeNullOrEmpty, "filePath");
            }

            if (!File.Exists(filePath))
            {
                throw new ArgumentException("The specified value must be a valid file path to an existing file.", "filePath");
            }

            // Shared read/write access lets the header be read while another process holds the
            // workbook open.
            using (var wbStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] header = new byte[compoundBinaryFileHeader.Length];
                // A file shorter than the header leaves the rest of the buffer zero, so it cannot
                // match.
                wbStream.Read(header, 0, header.Length);
                return header.SequenceEqual(compoundBinaryFileHeader);
            }
        }

        /// <summary>
        /// Generates a unique string such that it is not equal to any of the given existing strings.
        /// </summary>
        /// <param name="input">Parameters necessary to generate the string by applying the input.Format to the input.FormatParams.
        /// <br/>The string should be restricted to 31 characters. 
        /// <br/>If generated string is larger than 31 characters then truncate input.IndexOfParamToBeTruncated parameter by necessary characters to reduce final string size to 31.
        /// <br/>The value of input.UniqueFormatIdParam parameter is set to next string (number) that hasn't been used.
        /// <br/>The input.UniqueFormatIdParam will be truncated if necessary using same logic described for input.IndexOfParamToBeTruncated.
        /// </param>
        /// <param name="existingStrings">Collection of existing strings.</param>
        /// <returns>A unique string to be used by caller.</returns>
        public static String GetUniqueString(UniqueStringInput input, IEnumerable<String> existingStrings)
        {
            Throw.IfNull(input, "input");
            Throw.IfNull(existingStrings, "existingStrings");

            // Duplicates in existingStrings are harmless; names match ignoring case, as Excel's
            // sheet names do.
            var existingStringSet = new HashSet<String>(existingStrings, StringComparer.OrdinalIgnoreCase);

            // If the base string is free it is used unchanged; numbering only starts on a
            // collision.
            String baseString = GenerateString(input.Format, input.FormatParams.ToArray(), input.IndexOfParamToBeTruncated, 31); // Max 31 characters allowed for sheet name.
            if (!existingStringSet.Contains(baseString))
            {
                return baseString;
            }

            // Unable to use base name, try new names with number appended.
            int idCounter = 0;
            string uniqueIdString;
            String[] uniqueIdFormatParams = input.UniqueIdFormatParams.ToArray();
            string nextString;
            do
            {
                // Ids start at 1 and rise until a free name appears. For example, if "Data" and
                // "Data (1)" are taken, "Data (2)" is returned. Truncation to 31 characters could
                // make later ids collide, so the loop keeps going.
                uniqueIdString = (++idCounter).ToString(CultureInfo.InvariantCulture);
                uniqueIdFormatParams[input.IndexOfUniqueIdFormatParam] = uniqueIdString;
                nextString = GenerateString(input.UniqueIdFormat, uniqueIdFormatParams, input.IndexOfUniqueIdFormatParamToBeTruncated, 31); // Max 31 characters allowed for sheet name.
            } while (existingStringSet.Contains(nextString));

            return nextString;
        }

        #region Utils

        private static String GenerateString(String format, String[] formatParams, Int32 indexOfParamToBeTruncated, Int32 maxCharsAllowed)
        {
            String unique = String.Format(CultureInfo.CurrentCulture, format, formatParams);
            if (unique.Length <= maxCharsAllowed)
            {
                return unique;
            }

            // Only the parameter chosen for truncation is shortened. For example, with a
            // 35-character result and a 10-character parameter, extra is 4 and the parameter keeps
            // 6 characters.
            var extra = unique.Length - maxCharsAllowed;
            String val = formatParams[indexOfParamToBeTruncated] ?? String.Empty;

            if (val.Length >= extra)
            {
                var truncatedParams = formatParams.ToArray();
                truncatedParams[indexOfParamToBeTruncated] = val.Substring(0, val.Length - extra);
                return String.Format(CultureInfo.CurrentCulture, format, truncatedParams);
            }
            else
            {
                // If the chosen parameter is too short to absorb the excess, the whole formatted
                // string is cut to the limit instead.
                return unique.Substring(0, unique.Length - extra);
            }
        }

        /// <summary>
        /// Gets the range references of the provided rows.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="rows">The rows.</param>
        /// <returns>the <see cref="Range"/> references.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="worksheet"/> cannot be <c>null</c>.
        /// <br/><paramref name="rows"/> cannot be <c>null</c>.
        /// </exception>
        public static IEnumerable<Range> GetWorksheetRowRanges(_Worksheet worksheet, IEnumerable<Int32> rows)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (rows == null)
            {
                throw new ArgumentNullException("rows");
            }

            return GetRowRanges();

            IEnumerable<Range> GetRowRanges()
            {
                // Each address string is kept under 255 characters, the length limit of a Range
                // reference. Longer row lists are split across several Range objects.
                const Int32 MAX_REF_LENGTH = 254;

                String seperator = worksheet.Application.GetListSeparator();
                StringBuilder sb = new StringBuilder();
                foreach (var r in rows)
                {
                    string q = String.Concat("A", r.ToString());
                    if (sb.Length + q.Length >= MAX_REF_LENGTH)
                    {
                        // This drops the trailing separator before the chunk is yielded.
                        sb.Length = sb.Length - 1;
                        yield return worksheet.Range[sb.ToString()];
                        sb.Clear();
                    }

                    // Each row is addressed by its column A cell, for example "A5". The separator
                    // is the application's list separator, not always a comma.
                    sb.Append(String.Concat(q, seperator));
                }

                if (sb.Length > 0)
                {
                    sb.Length = sb.Length - 1;
                    yield return worksheet.Range[sb.ToString()];
                }
            }
        }

        /// <summary>
        /// Gets the range references of the provided columns.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>the <see cref="Range"/> references.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="worksheet"/> cannot be <c>null</c>.
        /// <br/><paramref name="columns"/> cannot be <c>null</c>.
        /// </exception>
        public static IEnumerable<Range> GetWorksheetColumnRanges(_Worksheet worksheet, IEnumerable<Int32> columns)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }

            return GetColumnRanges();

            IEnumerable<Range> GetColumnRanges()
            {
                // The same 254-character chunking is used as for rows. Each column is addressed by
                // its row 1 cell, for example "C1".
                const Int32 MAX_REF_LENGTH = 254;

                String seperator = worksheet.Application.GetListSeparator();
                StringBuilder sb = new StringBuilder();
                foreach (var c in columns.Select(column => SpreadsheetUtility.GetColumnName(column)))
                {
                    String q = String.Concat(c, "1");
                    if (sb.Length + q.Length >= MAX_REF_LENGTH)
                    {
                        sb.Length = sb.Length - 1;
                        yield return worksheet.Range[sb.ToString()];
                        sb.Clear();
                    }

                    sb.Append(String.Concat(q, seperator));
                }

                if (sb.Length > 0)
                {
                    sb.Length = sb.Length - 1;
                    yield return worksheet.Range[sb.ToString()];
                }
            }
        }
        #endregion
    }
}
#pragma warning restore
