using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Represents a file-based or web-based source of data.
    /// </summary>
    public class LinkSource
    {
        /// <summary>
        /// Gets the type of the <see cref="LinkSource"/>.
        /// </summary>
        /// <value>The type of the link source.</value>
        public LinkSourceType LinkSourceType { get; protected set; }

        /// <summary>
        /// Gets the sheet name of the <see cref="LinkSource"/>.
        /// </summary>
        /// <value>The name of the sheet.</value>
        public String SheetName { get; protected set; }

        /// <summary>
        /// Gets the name of the <see cref="LinkSource"/>.
        /// </summary>
        /// <value>The name.</value>
        public String Name { get; protected set; }

        /// <summary>
        /// Gets the status of the <see cref="LinkSource"/>.
        /// </summary>
        /// <value>The status.</value>
        public LinkSourceStatus Status { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="LinkSource"/> is web based.
        /// </summary>
        /// <value><c>true</c> if this instance is web based; otherwise, <c>false</c>.</value>
        public bool IsWebBased { get; internal set; }

        /// <summary>
        /// Prevents base instantiation of <see cref="LinkSource"/>.
        /// </summary>
        protected LinkSource() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkSource"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="name">The name.</param>
        public LinkSource(LinkSourceType type, String sheetName, String name)
        {
            // Name can be null/empty
            if (String.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value cannot be null or empty.", "sheetName");
            }

            LinkSourceType = type;
            SheetName = sheetName;
            Name = name;
        }

        /// <summary>
        /// Verifies the link statuses of the provided <paramref name="linkSources"/> against the provided <paramref name="fileReference"/> local or web-based path.
        /// For web-based files, we don't need to do any processing, a web-based link source is either found or web unavailable. We process only local links.
        /// </summary>
        /// <param name="fileReference">The local or web-based path to the file.</param>
        /// <param name="linkSources">The list of <see cref="LinkSource"/> to verify.</param>
        /// <exception cref="ArgumentException">
        /// <paramref name="fileReference"/> cannot be <c>null</c> or empty.
        /// <br/><paramref name="linkSources"/> cannot be <c>null</c>.
        /// </exception>
        public static void VerifyLinks(String fileReference, IEnumerable<LinkSource> linkSources)
        {
            if (String.IsNullOrEmpty(fileReference))
            {
                throw new ArgumentException(Strings.ValueCantBeNullOrEmpty, "fileReference");
            }

            if (linkSources == null)
            {
                throw new ArgumentException(Strings.ValueCantBeNull, "linkSources");
            }

            // Only the first element decides the path for the whole batch, so every source is
            // assumed to share its web or local kind. A null or empty sequence's first entry gives
            // false, which sends it to the local check.
            if (linkSources.FirstOrDefault()?.IsWebBased ?? false)
            {
                // Web sources are never opened or inspected here; each non-null entry is simply
                // marked Found.
                foreach (var webLinkSource in linkSources.Where(ls => ls != null))
                {
                    webLinkSource.Status = LinkSourceStatus.Found;
                }
            }
            else
            {
                VerifyLocalPath(fileReference, linkSources);
            }
        }

        private static void VerifyLocalPath(String localPath, IEnumerable<LinkSource> linkSources)
        {
            // A missing file marks every source FileNotFound and skips opening it, so no source
            // keeps a stale earlier status.
            if (!File.Exists(localPath))
            {
                linkSources.UpdateLinkSourceStatus(LinkSourceStatus.FileNotFound);
                return;
            }

            // file could be locked, or exclusively open by another process, in order to read the same file open it in read-only mode and allow shared read/writes so other processes can release the lock
            using (FileStream wbStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    // The package opens read-only. An encrypted workbook is not an Open XML
                    // package, so the open fails with FileFormatException instead of returning a
                    // document.
                    using (var xlPkg = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(wbStream, false))
                    {
                        foreach (var linkSource in linkSources.ValidLinkSources())
                        {
                            // Types other than DefinedName and Chart fall through and keep
                            // whatever Status they already had.
                            switch (linkSource.LinkSourceType)
                            {
                                case LinkSourceType.DefinedName:
                                    linkSource.Status = GetDefinedNameStatus(xlPkg.WorkbookPart, linkSource);
                                    break;
                                case LinkSourceType.Chart:
                                    linkSource.Status = GetChartStatus(xlPkg.WorkbookPart, linkSource);
                                    break;
                            }
                        }
                    }
                }
                catch (FileFormatException)
                {
                    // Every format failure is reported as FileIsEncrypted for all sources,
                    // including ones that were already updated before the throw.
                    linkSources.UpdateLinkSourceStatus(LinkSourceStatus.FileIsEncrypted);
                }
            }
        }

        #region Lookup Utilities

        /// <summary>
        /// The sheet is checked before the name, so a missing sheet reports SheetNotFound even if
        /// the name exists elsewhere.
        /// </summary>
        private static LinkSourceStatus GetDefinedNameStatus(DocumentFormat.OpenXml.Packaging.WorkbookPart wbPart, LinkSource linkSource)
        {
            // Find sheet
            var sheet = GetSheet(wbPart, linkSource.SheetName);

            if (sheet == null)
            {
                return LinkSourceStatus.SheetNotFound;
            }

            // Find name
            if (!wbPart.Workbook.Descendants<S.DefinedName>().Any(d => (d != null && (d.Name?.Value.Equals(linkSource.Name, StringComparison.OrdinalIgnoreCase) ?? false))))
            {
                return LinkSourceStatus.LinkSourceNotFound;
            }

            return LinkSourceStatus.Found;
        }

        private static LinkSourceStatus GetChartStatus(DocumentFormat.OpenXml.Packaging.WorkbookPart wbPart, LinkSource linkSource)
        {
            // Find sheet
            var sheet = GetSheet(wbPart, linkSource.SheetName);

            if (sheet == null)
            {
                return LinkSourceStatus.SheetNotFound;
            }

            // Find chart
            bool chartFound = (from drawingPart in wbPart.GetPartById(sheet.Id).GetPartsOfType<DocumentFormat.OpenXml.Packaging.DrawingsPart>().Where(drawingPart => drawingPart != null)
                               from nvdp in drawingPart.WorksheetDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties>()
                               where nvdp != null
                               select new { drawingPart, nvdp })
                                .Select(c => new { c.drawingPart, attr = c.nvdp.GetAttribute("name", String.Empty) })
                                .Where(c => String.IsNullOrEmpty(linkSource.Name) || c.attr.Value == linkSource.Name)
                                .Select(c => 1).Any();

            if (!chartFound)
            {
                return LinkSourceStatus.LinkSourceNotFound;
            }

            return LinkSourceStatus.Found;
        }

        /// <summary>
        /// Gets the sheet associated to the provided <paramref name="sheetName"/>.
        /// </summary>
        /// <param name="wbPart">The <see cref="DocumentFormat.OpenXml.Packaging.WorkbookPart"/>.</param>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <returns>The <see cref="S.Sheet"/>.</returns>
        private static S.Sheet GetSheet(DocumentFormat.OpenXml.Packaging.WorkbookPart wbPart, String sheetName)
        {
            // Sheet names are matched case-insensitively, and the first match wins.
            return wbPart.Workbook.Descendants<S.Sheet>().FirstOrDefault(s => s.Name.HasValue && s.Name.Value.Equals(sheetName, StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
