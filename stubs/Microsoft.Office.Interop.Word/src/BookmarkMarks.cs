// Part of the stand-in for Word (Microsoft.Office.Interop.Word). Word is a host program and cannot
// run here; this class reads the bookmarks of a Word (.docx) file for Range.InsertFile: the
// position of each bookmark start and end, counted in the text the file's paragraphs and tables
// give in an in-memory DocumentClass (paragraphs end with '\r', cells and rows with "\r\a").
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The bookmarks of a file, as its elements are inserted.
    /// </summary>
    internal class BookmarkMarks
    {
        private readonly Dictionary<string, (string Name, int Start)> started = new Dictionary<string, (string Name, int Start)>();

        /// <summary>
        /// Gets the bookmarks read so far whose end was found: name, start and end.
        /// </summary>
        public List<(string Name, int Start, int End)> Bookmarks { get; } = new List<(string Name, int Start, int End)>();

        /// <summary>
        /// Reads the bookmark starts and ends of a body element that is inserted at a position.
        /// </summary>
        public void Read(OpenXmlElement element, int position)
        {
            if (element is W.Table table)
            {
                foreach (W.TableRow row in table.Elements<W.TableRow>())
                {
                    foreach (W.TableCell cell in row.Elements<W.TableCell>())
                    {
                        foreach (W.Paragraph paragraph in cell.Elements<W.Paragraph>())
                        {
                            this.Read(paragraph, position);
                            position += paragraph.InnerText.Length + 1;
                        }

                        // A cell ends with "\r\a"; an empty cell still has its mark.
                        position += cell.Elements<W.Paragraph>().Any() ? 1 : 2;
                    }

                    position += 2;
                }

                return;
            }

            this.Mark(element, ref position);
        }

        private void Mark(OpenXmlElement element, ref int position)
        {
            switch (element)
            {
                case OpenXmlLeafTextElement text:
                    position += text.Text.Length;
                    return;
                case W.BookmarkStart bookmarkStart when bookmarkStart.Id?.Value != null:
                    this.started[bookmarkStart.Id.Value] = (bookmarkStart.Name?.Value, position);
                    return;
                case W.BookmarkEnd bookmarkEnd when bookmarkEnd.Id?.Value != null && this.started.TryGetValue(bookmarkEnd.Id.Value, out var start):
                    this.started.Remove(bookmarkEnd.Id.Value);
                    if (!string.IsNullOrEmpty(start.Name))
                    {
                        this.Bookmarks.Add((start.Name, start.Start, System.Math.Max(start.Start, position)));
                    }

                    return;
            }

            foreach (OpenXmlElement child in element.ChildElements)
            {
                this.Mark(child, ref position);
            }
        }
    }
}
