/*
 * These tests drive one Word host session in this process, which all facts of the class share.
 * Each fact opens a new document with host commands and gets the WordDesignDocument from the
 * design template's note block. It then makes a block, either a cell-level link or a published
 * table, and records the block's link with LinkTo. Finally it checks the document's text,
 * bookmarks, highlight colours and the linked id found at the selection. The theory checks the
 * static conversions from bookmark and content control names to block ids, without the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.Managers;
using WordHost;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner.Tests
{
    /// <summary>
    /// The designer's design document in the Word host, in this process: linking a value into a
    /// paragraph and a range as a table, and keeping the links in the document. The link creator
    /// reads the workbook through Aspose, whose licence the stand-ins refuse, so the tests make the
    /// calls it makes on the document with the workbook's values.
    /// </summary>
    public sealed class DesignDocumentTests : IClassFixture<DesignDocumentTests.Session>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and passes the same instance to every
        /// test's constructor, so tests must not rely on documents made by other tests.
        /// </summary>
        private readonly Session session;

        public DesignDocumentTests(Session session)
        {
            this.session = session;
        }

        [Fact]
        public void A_value_linked_into_a_paragraph_and_saved_with_Word_is_kept_in_the_document_and_found_again_when_it_is_opened()
        {
            string file = Path.Combine(this.session.Folder, "linked.docx");
            // The second paragraph reads "Total sales: 1,000", and the selection covers "1,000",
            // which the link then replaces.
            this.session.NewDocument("type Sales grew.", "type Total sales: 1,000", "select 1,000");
            WordDesignDocument design = this.session.DesignDocument();

            // As the assertions below show, the value "1,250" is written over the selection, and
            // the new block's id comes back in cellId.
            Assert.True(DocumentData.MyDesignTemplate.TryCreateCellLevelLink("1,250", "Total", false, out string cellId));
            // A single cell is one row by one column.
            LinkTo(design, "Total", cellId, 1, 1);
            // The document is saved and reopened, and the selection is put back inside the linked
            // value so that the lookup at the end has a block to find.
            this.session.Run("save " + file, "open " + file, "select 1,250");

            WordDesignDocument opened = this.session.DesignDocument();
            // Reopening gives a new design document object, so the id found next must come from
            // what was saved in the file.
            Assert.NotSame(design, opened);
            // Word ends each paragraph's range text with a carriage return.
            Assert.Equal("Total sales: 1,250\r", this.session.Application.ActiveDocument.Content.Paragraphs[2].Range.Text);
            Assert.Equal(cellId, WordControlsInteractionManager.GetCurrentlySelectedLinkedStringId(opened.GetDocumentContainerIdentity(), opened));
        }

        [Fact]
        public void Publishing_a_linked_range_inserts_its_table_tagged_with_the_ids_of_its_rows_and_columns()
        {
            string converted = Path.Combine(this.session.Folder, "quarters.docx");
            // This writes a 3 by 3 table whose first row holds the column headers, with an empty
            // top-left cell, and whose first column holds the row labels Q1 and Q2.
            WriteTable(converted, new[] { string.Empty, "North", "South" }, new[] { "Q1", "10", "20" }, new[] { "Q2", "30", "40" });
            this.session.NewDocument("type Quarters:");
            WordDesignDocument design = this.session.DesignDocument();
            // These map a table row or column number to an Excel link id, and are passed
            // unchanged: the assertions below expect, for example, row 4 back with id "2".
            var rows = new Dictionary<int, string> { { 2, "0" }, { 3, "1" }, { 4, "2" } };
            var columns = new Dictionary<int, string> { { 1, "0" }, { 2, "1" }, { 3, "2" } };
            // PublishExcelLink fills this through ref with the id of the inserted table block.
            string tableBlockId = null;

            Assert.True(design.PublishExcelLink("Quarters", converted, null, rows, columns, ref tableBlockId, out ErrorInfo error), error?.ExceptionMsg);
            LinkTo(design, "Quarters", tableBlockId, 3, 3);

            // This is the character offset of "30", the Q2 / North cell. Selecting from that
            // offset to itself puts the cursor in that cell.
            int cell = this.session.Application.ActiveDocument.Content.Text.IndexOf("30", StringComparison.Ordinal);
            this.session.Run("select " + cell + " " + cell);
            DetailTable table = design.GetDetailTableFromSelection();
            Assert.Equal(tableBlockId, table?.BlockId);
            Assert.Equal(new[] { "2:0", "3:1", "4:2" }, table.GetRows().Select(r => r.Row + ":" + r.ExcelLinkId));
            Assert.Equal(new[] { "1:0", "2:1", "3:2" }, table.GetColumns().Select(c => c.Column + ":" + c.ExcelLinkId));
            // The third row entry, with key 4, has a bookmark over the Q2 row. Word's row text
            // ends each cell with \r\a and adds one more \r\a for the end-of-row mark.
            Assert.Equal("Q2\r\a30\r\a40\r\a\r\a", this.session.Bookmark(table.GetRows()[2].Id.ToString()).Range.Text);
            Assert.Equal(tableBlockId, WordControlsInteractionManager.GetCurrentlySelectedLinkedStringId(design.GetDocumentContainerIdentity(), design));
        }

        [Fact]
        public void Highlight_Results_colours_the_linked_values_and_gives_them_back_their_own_colours_when_it_is_turned_off()
        {
            this.session.NewDocument("type Total sales: 1,000", "select 1,000");
            WordDesignDocument design = this.session.DesignDocument();
            Assert.True(DocumentData.MyDesignTemplate.TryCreateCellLevelLink("1,250", "Total", false, out string cellId));
            LinkTo(design, "Total", cellId, 1, 1);
            // This range spans the five characters of "1,250".
            Word.Range value = this.session.Bookmark(cellId).Range;
            // Duplicate gives a separate range, so moving comma's ends leaves value unchanged.
            // With Start + 1 and Start + 2, comma covers only the ",".
            Word.Range comma = value.Duplicate;
            comma.Start = value.Start + 1;
            comma.End = value.Start + 2;
            // Colour index 7 on the comma alone lets the test check that each character's own
            // highlight comes back.
            comma.HighlightColorIndex = (Word.WdColorIndex)7;

            this.session.Run("press HighlightResultsButton");
            Assert.Equal(Word.WdColorIndex.wdBrightGreen, value.HighlightColorIndex);

            this.session.Run("press HighlightResultsButton");
            // Each of the five characters is read one at a time. For p = Start + 1 the range is
            // the comma and gives 7, and the others give 0, so only the comma's own colour
            // remains.
            Assert.Equal(new[] { 0, 7, 0, 0, 0 }, Enumerable.Range(value.Start, 5).Select(p => { comma.Start = p; comma.End = p + 1; return (int)comma.HighlightColorIndex; }));
        }

        /// <summary>
        /// Keeps the link of the block to the named range of the workbook in the document's links, as
        /// the link creator does once the block is in place.
        /// </summary>
        private void LinkTo(WordDesignDocument design, string rangeName, string blockId, int rows, int columns)
        {
            // The workbook is figures.xlsx in the session folder, as a local folio.
            var workbook = new LibraryObjectHeader { ObjectRelativeLocation = this.session.Folder, ObjectName = "figures.xlsx", MyObjectType = ObjectType.LocalFolio };
            // Ends are derived from the block size: rows = 3 and columns = 3 give (4, 4), and a 1
            // by 1 block gives (2, 2), the same address as the top-left.
            var range = new SourceExcelLinkDetail { MySheetName = "Sales", MyRangeName = rangeName, MyTopLeftAddress = new CellAddress(2, 2), MyBottomRightAddress = new CellAddress(1 + rows, 1 + columns) };
            // The link goes into the links of the folio properties that the manager keeps for this
            // design document's container identity.
            DocumentDataManager.TheMgr.GetFolioProperties(design.GetDocumentContainerIdentity()).MyLinks.AddLink(workbook, range, blockId, string.Empty);
        }

        [Theory]
        [InlineData("_1b4e28ba_2fa1_11d2_883f_0016d3cca427", "1b4e28ba-2fa1-11d2-883f-0016d3cca427")]
        [InlineData("1b4e28ba_2fa1_11d2_883f_0016d3cca427", "00000000-0000-0000-0000-000000000000")]
        [InlineData("_Toc123", "00000000-0000-0000-0000-000000000000")]
        [InlineData(null, "00000000-0000-0000-0000-000000000000")]
        public void A_bookmark_name_gives_the_id_of_its_block(string bookmarkName, string blockId)
        {
            // A GUID written with underscores for hyphens and one leading underscore converts.
            // Without the leading underscore, with a non-GUID name, or with null, the result is
            // Guid.Empty.
            Assert.Equal(new Guid(blockId), WordDesignDocument.ConvertBookmarkIdToGuid(bookmarkName));
            // Content control ids need the "_contentSection" prefix before the bookmark form. With
            // null, the argument is the prefix alone.
            Assert.Equal(new Guid(blockId), WordDesignDocument.ConvertContentControlIdToGuid("_contentSection" + bookmarkName));
            // Without the prefix, even a valid bookmark name gives Guid.Empty.
            Assert.Equal(Guid.Empty, WordDesignDocument.ConvertContentControlIdToGuid(bookmarkName));
        }

        private static void WriteTable(string path, params string[][] rows)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                // Each string becomes a cell that holds a paragraph, a run and a text.
                var table = new W.Table(rows.Select(row => new W.TableRow(row.Select(text => new W.TableCell(new W.Paragraph(new W.Run(new W.Text(text))))))));
                // The empty paragraph after the table keeps the body ending in a paragraph, as
                // Word expects.
                main.Document = new W.Document(new W.Body(table, new W.Paragraph()));
                main.Document.Save();
            }
        }

        /// <summary>
        /// One run of the Word host with the designer, shared by the tests: each test works in a new
        /// document of its own.
        /// </summary>
        public sealed class Session : IDisposable
        {
            private readonly HostSession host;

            public Session()
            {
                // The GUID in "N" format, 32 hex digits, gives each session a folder of its own.
                this.Folder = Path.Combine(Path.GetTempPath(), "wordhost-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(this.Folder);
                // The host reads from an empty input and writes to a discarded writer, so commands
                // reach it only through Execute.
                this.host = new HostSession(new StringReader(string.Empty), new StringWriter());
                // This is set before the add-in loads, so message boxes raised while it loads are
                // already answered with OK.
                this.host.Execute(new[] { "autoclick", "OK" });
                this.host.Load(AddInCatalog.Get("designer"));
            }

            public string Folder { get; }

            public Word.ApplicationClass Application => this.host.Application;

            public void NewDocument(params string[] commands)
            {
                // The added document becomes the active one, which the commands and later lookups
                // work on.
                this.Application.Documents.Add();
                this.Run(commands);
            }

            public void Run(params string[] commands)
            {
                foreach (string command in commands)
                {
                    // Each command line is split into the argument array that Execute takes.
                    this.host.Execute(ExcelHost.CommandLine.Split(command));
                }
            }

            /// <summary>
            /// Gets the design document of the active document, as the add-in's engine asks for it.
            /// </summary>
            public WordDesignDocument DesignDocument()
            {
                // If the note block is another type, the cast throws.
                Assert.True(DocumentData.MyDesignTemplate.TryGetNoteblock("Document", "DocumentNoteBlock", out INoteTagger noteTagger));
                return (WordDesignDocument)noteTagger;
            }

            public Word.Bookmark Bookmark(string blockId)
            {
                Word.Bookmarks bookmarks = this.Application.ActiveDocument.Bookmarks;
                // Bookmarks with names that begin with an underscore are hidden, like the block
                // bookmarks in the theory, and are listed only with ShowHidden set.
                bookmarks.ShowHidden = true;
                // Single throws unless exactly one bookmark has the converted name.
                return bookmarks.Cast<Word.Bookmark>().Single(b => b.Name == WordDesignDocument.ConvertGuidStringToBookmarkId(blockId));
            }

            public void Dispose()
            {
                // This runs once, after the last test of the class.
                this.host.Dispose();
            }
        }
    }
}
