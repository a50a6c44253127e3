/*
 * Converts between in-memory Word documents and .docx packages. Open lets InsertFile bring in the
 * body and removes the paragraph mark left over from the blank document. It then copies every
 * custom XML part of the package into the document and marks it saved. Save gives before-save
 * handlers a chance to cancel. Otherwise BodyWriter turns the document's paragraphs, tables and
 * bookmarks into an Open XML body, which is written with the document's custom XML parts into a
 * new package. Bookmark positions are character offsets into the document text, and BodyWriter
 * consumes them in one pass as it walks that text in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    /// <summary>
    /// Opens and saves documents for the host. The Word stand-in keeps documents in memory only,
    /// so the host keeps them in Word (.docx) files: the paragraphs' text, the tables, the bookmarks
    /// and the custom XML parts. Opening inserts the file into a new document, as Word's
    /// Range.InsertFile does, and takes the file's custom XML parts. Saving raises DocumentBeforeSave
    /// first, as Word does (a handler may cancel it).
    /// </summary>
    public static class DocumentFile
    {
        public static Word.Document Open(Word.Application application, string path)
        {
            Word.Document document = application.Documents.Add();
            document.Content.InsertFile(Path.GetFullPath(path));

            // The file's last paragraph is the document's last: the blank document's own mark goes.
            string text = document.Content.Text;
            if (text.EndsWith("\r\r", StringComparison.Ordinal))
            {
                Word.Range mark = document.Content;
                // For text "Hello\r\r" (length 7), the range 5-6 removes the first of the two
                // final marks, so the document ends in a single paragraph mark.
                mark.Start = text.Length - 2;
                mark.End = text.Length - 1;
                mark.Text = string.Empty;
            }

            // The package is opened read-only just to read its custom XML parts; the body has
            // already come in through InsertFile.
            using (WordprocessingDocument package = WordprocessingDocument.Open(path, false))
            {
                foreach (CustomXmlPart part in package.MainDocumentPart.CustomXmlParts)
                {
                    using (var reader = new StreamReader(part.GetStream()))
                    {
                        // Each part's stream is read as text and added as a new part; only the XML
                        // text is passed, no id.
                        document.CustomXMLParts.Add(reader.ReadToEnd());
                    }
                }
            }

            // Set so the loaded document counts as unchanged.
            document.Saved = true;
            return document;
        }

        public static void Save(Word.Document document, string path)
        {
            var application = (Word.ApplicationClass)document.Application;
            // A true result means a handler cancelled: no file is written and Saved is left as it
            // was.
            if (application.OnDocumentBeforeSave(document, false))
            {
                return;
            }

            // BodyWriter reads the bookmarks in its constructor, so the body reflects the document
            // as it stands after the before-save handlers ran.
            var writer = new BodyWriter(document);
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = package.AddMainDocumentPart();
                mainPart.Document = new W.Document(writer.Write());
                mainPart.Document.Save();
                foreach (CustomXMLPart part in document.CustomXMLParts)
                {
                    CustomXmlPart customXmlPart = mainPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    // Each part is written as UTF-8 without a byte-order mark; a null XML string
                    // becomes an empty part.
                    using (var stream = new MemoryStream(new System.Text.UTF8Encoding(false).GetBytes(part.XML ?? string.Empty)))
                    {
                        customXmlPart.FeedData(stream);
                    }
                }
            }

            document.Saved = true;
        }

        /// <summary>
        /// Writes the text of a document as the body of a Word file: its paragraphs and tables,
        /// with the bookmarks' starts and ends where they lie in the text.
        /// </summary>
        private sealed class BodyWriter
        {
            private readonly Word.Document document;
            /// <summary>
            /// Bookmark starts and ends as (text position, tie-break order, element), sorted so
            /// that at one position ends come first (order 0), then starts (1), then the ends of
            /// empty bookmarks (2).
            /// </summary>
            private readonly List<(int Position, int Order, OpenXmlElement Element)> marks = new List<(int Position, int Order, OpenXmlElement Element)>();
            /// <summary>
            /// Index of the first mark not yet placed; Paragraph advances it as paragraphs are
            /// written in document order, so each mark is placed once.
            /// </summary>
            private int next;
            /// <summary>
            /// The most recently written paragraph, which receives any marks left after the last
            /// paragraph.
            /// </summary>
            private W.Paragraph last;

            public BodyWriter(Word.Document document)
            {
                this.document = document;
                Word.Bookmarks bookmarks = document.Bookmarks;
                bool hidden = bookmarks.ShowHidden;
                // ShowHidden is turned on so hidden bookmarks are written too, and its previous
                // value is put back afterwards.
                bookmarks.ShowHidden = true;
                int id = 0;
                foreach (Word.Bookmark bookmark in bookmarks)
                {
                    // Sequential ids pair each BookmarkStart with its BookmarkEnd.
                    string bookmarkId = (id++).ToString(CultureInfo.InvariantCulture);
                    this.marks.Add((bookmark.Start, 1, new W.BookmarkStart { Name = bookmark.Name, Id = bookmarkId }));
                    // An empty bookmark's end gets order 2 so it follows its own start; others get
                    // 0 so they close before a bookmark starting at the same place opens.
                    this.marks.Add((bookmark.End, bookmark.Start == bookmark.End ? 2 : 0, new W.BookmarkEnd { Id = bookmarkId }));
                }

                bookmarks.ShowHidden = hidden;
                // Example: A at 0-5, B at 5-9 and empty C at 5, enumerated in that order, sort at
                // position 5 as A's end, B's start, C's start, C's end. OrderBy is stable, so
                // starts at one position keep the bookmarks' order.
                this.marks = this.marks.OrderBy(m => m.Position).ThenBy(m => m.Order).ToList();
            }

            public W.Body Write()
            {
                var body = new W.Body();
                List<Word.Table> tables = this.document.Content.Tables.Cast<Word.Table>().ToList();
                foreach (Word.Paragraph paragraph in this.document.Content.Paragraphs)
                {
                    Word.Range range = paragraph.Range;
                    // A paragraph inside a table's range is not written on its own; the table is
                    // written once, at the paragraph where it starts, and its later paragraphs are
                    // skipped.
                    Word.Table table = tables.FirstOrDefault(t => t.Range.Start <= range.Start && range.Start < t.Range.End);
                    if (table == null)
                    {
                        // The last character, the paragraph mark, is dropped, but its position
                        // still counts as start + text length in Paragraph.
                        body.AppendChild(this.Paragraph(range.Start, range.Text.Substring(0, range.Text.Length - 1)));
                    }
                    else if (table.Range.Start == range.Start)
                    {
                        body.AppendChild(this.Table(table));
                    }
                }

                // Marks after the last paragraph mark end the last paragraph.
                for (; this.next < this.marks.Count; this.next++)
                {
                    this.last.AppendChild(this.marks[this.next].Element);
                }

                // The section properties go last in the body.
                body.AppendChild(new W.SectionProperties());
                return body;
            }

            private W.Table Table(Word.Table table)
            {
                // Every border is a single line of size 4, which Open XML reads in eighths of a
                // point.
                var result = new W.Table(new W.TableProperties(new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 })));
                // One grid column per table column, with no widths set.
                result.AppendChild(new W.TableGrid(Enumerable.Range(0, table.Columns.Count).Select(i => new W.GridColumn())));
                foreach (Word.Row row in table.Rows)
                {
                    var tableRow = new W.TableRow();
                    foreach (Word.Cell cell in row.Cells)
                    {
                        var tableCell = new W.TableCell();
                        Word.Range range = cell.Range;
                        int start = range.Start;
                        // Paragraphs within a cell are separated by \r, and start moves past each
                        // text and its separator: a cell at 40 holding "ab\rc" gives paragraphs at
                        // 40 and 43.
                        foreach (string text in CellText(range).Split('\r'))
                        {
                            tableCell.AppendChild(this.Paragraph(start, text));
                            start += text.Length + 1;
                        }

                        tableRow.AppendChild(tableCell);
                    }

                    result.AppendChild(tableRow);
                }

                return result;
            }

            /// <summary>
            /// Writes a paragraph's text, with the marks that lie in it up to its paragraph mark.
            /// </summary>
            private W.Paragraph Paragraph(int start, string text)
            {
                var paragraph = new W.Paragraph();
                int offset = 0;
                // Because the marks are sorted, this takes every remaining mark up to and
                // including the paragraph mark's position; a mark before start lands at offset 0.
                for (; this.next < this.marks.Count && this.marks[this.next].Position <= start + text.Length; this.next++)
                {
                    // Text before the mark is flushed as a run first. Example: start 10, text
                    // "abcdef" and marks at 12 and 16 give run "ab", mark, run "cdef", mark, and
                    // no trailing run.
                    int at = Math.Max(offset, this.marks[this.next].Position - start);
                    if (at > offset)
                    {
                        paragraph.AppendChild(Run(text.Substring(offset, at - offset)));
                        offset = at;
                    }

                    paragraph.AppendChild(this.marks[this.next].Element);
                }

                if (offset < text.Length)
                {
                    paragraph.AppendChild(Run(text.Substring(offset)));
                }

                this.last = paragraph;
                return paragraph;
            }

            /// <summary>
            /// Preserve keeps the run's leading and trailing spaces.
            /// </summary>
            private static W.Run Run(string text) => new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
        }

        /// <summary>
        /// Gets the text of a table cell without its end-of-cell mark.
        /// </summary>
        public static string CellText(Word.Range cell)
        {
            string text = cell.Text;
            // A cell's range text ends in \r\a; text without that ending is returned unchanged.
            return text.EndsWith("\r\a", StringComparison.Ordinal) ? text.Substring(0, text.Length - 2) : text;
        }
    }
}
