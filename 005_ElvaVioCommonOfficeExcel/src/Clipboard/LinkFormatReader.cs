using System;
using System.IO;

namespace ElvaVio.Common.Office.Excel.Clipboard
{
    /// <summary>
    /// Reader for Link Embed Object format.
    /// </summary>
    internal static class LinkFormatReader
    {
        #region Methods

        #region Internal Methods

        /// <summary>
        /// Gets the clipboard text containing link information.
        /// </summary>
        /// <remarks>The Link object format is a sort of "embedded" link that holds a copy of a workbook and a reference to a="Sheet1".R2C1 in a document.</remarks>
        /// <param name="linkString">The link source file name and object.</param>
        /// <returns>True if linkString identified and valid</returns>
        internal static Boolean ContainsLinkString(out String linkString)
        {
            linkString = null;
            if (!System.Windows.Forms.Clipboard.ContainsData("Link"))
            {
                return false;
            }

            Object d = System.Windows.Forms.Clipboard.GetData("Link");
            // Clipboard data that is not a MemoryStream, including null, returns false. The stream
            // is disposed either way.
            using (MemoryStream ms = d as MemoryStream)
            {
                if (ms == null)
                {
                    return false;
                }

                // The stream is read with the StreamReader default encoding, UTF-8 with BOM
                // detection.
                StreamReader reader = new StreamReader(ms);
                String lnk = reader.ReadToEnd();
                if (String.IsNullOrEmpty(lnk))
                {
                    return false;
                }

                linkString = lnk;
                return true;
            }
        }

        /// <summary>
        /// Parses a link string of the form: "sccp\04012860\0&#039;[test.xls]Sheet1&#039;!R2C1\00100000000\00100000000".
        /// </summary>
        /// <param name="linkString">string of the form: "sccp\04012860\0&#039;[test.xls]Sheet1&#039;!R2C1\00100000000\00100000000"</param>
        /// <param name="fileName">output: file name</param>
        /// <param name="rangeString">output: range</param>
        /// <returns>True if it can parse the input string, false otherwise with filename and rangeString null.</returns>
        internal static Boolean TryParseLinkString(String linkString, out String fileName, out String rangeString)
        {
            fileName = null;
            rangeString = null;

            // Fields are separated by NUL characters. Exactly five fields are required: the second
            // is taken as the file name and the third as the range. A null linkString throws here
            // instead of returning false.
            string[] values = linkString.Split("\0".ToCharArray());
            if (values.Length != 5)
            {
                return false;
            }

            fileName = values[1];
            rangeString = values[2];
            return true;
        }
        #endregion
        #endregion
    }
}
