// Stand-in for the document of the paid word-processing library Aspose.Words, which is never used
// here: an in-memory document of paragraphs and tables that Save writes as a .docx file with
// DocumentFormat.OpenXml.
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// A document.
    /// </summary>
    public class Document : CompositeNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Document"/> class: one section holding one empty paragraph.
        /// </summary>
        public Document()
        {
            var section = new Section();
            section.Body.AppendChild(new Paragraph());
            this.AppendChild(section);
        }

        /// <summary>
        /// Gets the first section.
        /// </summary>
        internal Section FirstSection => this.Children.OfType<Section>().First();

        /// <summary>
        /// Saves the document as a .docx file.
        /// </summary>
        /// <param name="fileName">The path of the file; an existing file is replaced.</param>
        public void Save(string fileName)
        {
            // Unlike Aspose.Words, which chooses the output format from the file extension, this
            // stub always writes a .docx package, whatever the extension.
            using (var package = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = package.AddMainDocumentPart();
                var body = new W.Body();
                foreach (Section section in this.Children.OfType<Section>())
                {
                    foreach (Node node in section.Body.Children)
                    {
                        body.AppendChild(ToOpenXml(node));
                    }
                }

                body.AppendChild(new W.SectionProperties());
                mainPart.Document = new W.Document(body);
                mainPart.Document.Save();
            }
        }

        private static OpenXmlElement ToOpenXml(Node node)
        {
            switch (node)
            {
                case Tables.Table table:
                    return ToOpenXml(table);
                case Paragraph paragraph:
                    return ToOpenXml(paragraph);
                // Any node that is neither a table nor a paragraph is written as an empty
                // paragraph, so its content is lost. Aspose.Words writes such nodes with their
                // content.
                default:
                    return new W.Paragraph();
            }
        }

        private static W.Paragraph ToOpenXml(Paragraph paragraph)
        {
            var result = new W.Paragraph();
            if (paragraph.Text.Length > 0)
            {
                result.AppendChild(new W.Run(new W.Text(paragraph.Text.ToString()) { Space = SpaceProcessingModeValues.Preserve }));
            }

            return result;
        }

        private static W.Table ToOpenXml(Tables.Table table)
        {
            var rows = table.Children.OfType<Tables.Row>().ToList();
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Children.Count);
            var border = new W.TableBorders(
                new W.TopBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 });
            var result = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }, border));
            var grid = new W.TableGrid();
            for (int i = 0; i < columns; i++)
            {
                grid.AppendChild(new W.GridColumn());
            }

            result.AppendChild(grid);
            foreach (Tables.Row row in rows)
            {
                var tableRow = new W.TableRow();
                foreach (Tables.Cell cell in row.Children.OfType<Tables.Cell>())
                {
                    var tableCell = new W.TableCell(new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }));
                    foreach (Node child in cell.Children)
                    {
                        tableCell.AppendChild(ToOpenXml(child));
                    }

                    // A cell holds at least one paragraph.
                    if (!tableCell.Elements<W.Paragraph>().Any())
                    {
                        tableCell.AppendChild(new W.Paragraph());
                    }

                    tableRow.AppendChild(tableCell);
                }

                result.AppendChild(tableRow);
            }

            return result;
        }
    }
}
