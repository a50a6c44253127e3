namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Windows.Forms;
  using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
  using Jalvono.MAX.Client.DocumentInterface.Data;
  using Jalvono.MAX.Common.Data;
  using Jalvono.MAX.Common.Data.DocumentContent;
  using Jalvono.MAX.Common.Data.Interfaces;
  using Jalvono.MAX.Common.Data.Linking;
  using Jalvono.MAX.Common.Data.Security;
  using Jalvono.MAX.Common.DataModel;
  using Jalvono.MAX.Common.Resources;
  using Jalvono.MAX.Crossfire.Data;
  using Jalvono.MAX.Crossfire.Data.Document;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Common;
  using ElvaVio.OfficeConnect.Reporting.Clients;
  using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
  using ElvaVio.OfficeConnect.Windows;
  using Aspose.Cells;
  using Aspose.Words;
  using Aspose.Words.Tables;
  using Color = System.Drawing.Color;
  using NodeType = Aspose.Words.NodeType;
  using WordRow = Aspose.Words.Tables.Row;

  public class LinkManagementProvider : BaseProvider
  {
    #region Constants

    public static readonly string EXPORT_TEMP_WORDFILENAME = "TempExcelLinkExport";
    #endregion Constants

    #region Fields

    /// <summary>
    /// The identity of the document the links belong to.
    /// </summary>
    private readonly DocumentContainerIdentity documentId;

    public IExcelLinkingWordConversion MyWordExporter;

    /// <summary>
    /// Display message to enable the 'switching from destination to source switching to carry on when
    /// doing the update source to destination. This value is used to cache the value until the complete
    /// update source to destination completes. When we do a refresh of all the links, this boolean is
    /// set to the max content block size so we dont expect the user to answer the messagebox.
    /// </summary>
    private bool processEvenIfTagsAreLost;

    /// <summary>
    /// a value indicating whether the tables need to be switched from source formatting to destination
    /// formatting even if we lose the destination detail table comments, tags and query formulas.
    /// </summary>
    private bool processDestinationToSourceSwitch;

    /// <summary>
    /// Gets or sets the current noteblock.
    /// </summary>
    /// <value>The current noteblock.</value>
    public INoteTagger CurrentNoteBlock { get; set; }

    /// <summary>
    /// Gets or sets the link update info's.
    /// </summary>
    /// <value>The link update info's.</value>
    public List<LinkUpdateInfo> LinkUpdateInfos = new List<LinkUpdateInfo>();

    /// <summary>
    /// Display message to inform a user that the row and column in the word surface are getting switched from
    /// Source Table formatting to Destination Table formatting and we are losing destination tags, comments and
    /// query nfcs.
    /// </summary>
    private bool showLosingTagsMessage = true;

    /// <summary>
    /// cache to hold the link to word mapping so that we dont have to do multiple lookups.
    /// </summary>
    private readonly Dictionary<string, ContentSection> sectionByTableBlockId = new Dictionary<string, ContentSection>();

    /// <summary>
    /// Display message to inform a user that the tables are getting switched from Destination Table formatting to Source Formatting.
    /// </summary>
    /// <remarks>
    /// Added this development to Sparta to handle the scenario where the Source Table modifications change structurally. With structural
    /// changes, we cannot retain any formatting and we lose the comments, tags and formulas in the destination.
    /// </remarks>
    private bool showDestinationToSourceSwitchingMessage = true;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkManagementProvider"/> class.
    /// </summary>
    /// <param name="documentId">The document id.</param>
    public LinkManagementProvider(DocumentContainerIdentity documentId)
      : base()
    {
      this.documentId = documentId;
      // The Aspose license is set before any workbook or document is opened through this provider.
      LocalCacheMgr.TheMgr.InitializeAsposeLicense();
    }

    #endregion Constructors

    /// <summary>
    /// Tries the get linkable range names grouped by the sheet name.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="rangeInfosDt">The range infos dt.</param>
    /// <param name="sheetNames">The sheets in the Excel document.</param>
    /// <param name="password">The password.</param>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>true if success</returns>
    public bool TryGetLinkableRangeNamesBySheet(LibraryObjectHeader header, out Dictionary<string, List<ExcelRangeInfo>> rangeInfosDt, out List<string> sheetNames, out string password, out string errorMessage)
    {
      rangeInfosDt = null;
      sheetNames = null;

      if (TryGetLinkableRangeNames(header, out var rangeInfos, out sheetNames, out password, out errorMessage) == false)
      {
        return false;
      }

      rangeInfosDt = new Dictionary<string, List<ExcelRangeInfo>>();
      foreach (var rangeInfo in rangeInfos)
      {
        // Groups ranges under their sheet name in workbook name order. Sheets with no linkable
        // names get no key, but they still appear in sheetNames.
        if (!rangeInfosDt.TryGetValue(rangeInfo.SheetName, out var rlist))
        {
          rlist = new List<ExcelRangeInfo>();
          rangeInfosDt[rangeInfo.SheetName] = rlist;
        }
        rlist.Add(rangeInfo);
      }

      return true;
    }

    /// <summary>
    /// Removes the deleted links.
    /// </summary>
    /// <param name="lfdis">The LFDS.</param>
    /// <returns>The list of valid links from the precondition provided per the correspoding destination location.</returns>
    public List<LinkedFolioDisplayInfo> RemoveDeletedLinks(List<LinkedFolioDisplayInfo> lfdis)
    {
      var retVal = new List<LinkedFolioDisplayInfo>();
      try
      {
        var wfwDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(this.documentId);

        // Delete Invalid Links From Folio Properties
        foreach (var linkFolioInfo in lfdis)
        {
          // The location is compared as the enum's string form, which
          // TransformLinkUpdateToLinkDisplay and TransformLinkInfoToLinkDisplay also write.
          if (linkFolioInfo.Location == CrossfireLinkingLocation.Paragraph.ToString())
          {
            if (DocumentData.MyDesignTemplate.IsValidWordLocation(linkFolioInfo.BlockId))
            {
              retVal.Add(linkFolioInfo);
            }
            else
            {
              wfwDocumentData.MyFolioProperties.MyLinks.DeleteLink(linkFolioInfo.BlockId.ToString(), linkFolioInfo.LinkFolioId);
            }
          }
          else
          {
            if (wfwDocumentData.DesignTemplate.CrossfireLinkInsideTable(linkFolioInfo.BlockId))
            {
              retVal.Add(linkFolioInfo);
            }
            else
            {
              wfwDocumentData.MyFolioProperties.MyLinks.DeleteLink(linkFolioInfo.BlockId.ToString(), linkFolioInfo.LinkFolioId);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
        throw;
      }

      return retVal;
    }

    /// <summary>
    /// Tries to get the collection of linkable range names.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="rangeInfos">The range infos.</param>
    /// <param name="sheetNames">The sheets in the Excel document.</param>
    /// <param name="password">The password.</param>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>true if success</returns>
    public bool TryGetLinkableRangeNames(LibraryObjectHeader header, out List<ExcelRangeInfo> rangeInfos, out List<string> sheetNames, out string password, out string errorMessage)
    {
      rangeInfos = new List<ExcelRangeInfo>();
      sheetNames = new List<string>();
      password = string.Empty;
      try
      {
        errorMessage = null;
        LinkUpdateInfo lui = null;

        lui = new LinkUpdateInfo();
        lui.MySourceLinkInfo = new LinkedFolioInfo();
        lui.MySourceLinkInfo.MyHeader = header;
        lui.IsValid = true;

        // Check for valid Excel Document
        SetSourceExcelFileName(lui);
        if (lui.IsValid == false)
        {
          errorMessage = lui.Message;
          return false;
        }

        // Open a view of the source Excel Document using Aspose
        OpenExcelUsingAspose(lui);
        if (lui.IsValid == false)
        {
          errorMessage = lui.Message;
          return false;
        }

        // Get all the names ranges from the Workbook
        var wb = lui.AsposeWorkbook;
        foreach (Worksheet wsheet in wb.Worksheets)
        {
          sheetNames.Add(wsheet.Name);
        }

        foreach (Name name in wb.Worksheets.Names)
        {
          if (name.IsVisible)
          {
            var range = name.GetRange();
            // 1048576 rows and 16384 columns are the full sheet size of the xlsx format. Whole-row
            // and whole-column names are excluded, as are names whose range name contains "!".
            if (range != null && !(range.Name.Contains("!")) && range.RowCount != 1048576 && range.ColumnCount != 16384)
            {
              var rangeInfo = new ExcelRangeInfo();
              rangeInfo.RangeName = name.Text;
              rangeInfo.SheetName = range.Worksheet.Name;
              rangeInfo.Description = name.RefersTo;

              if (range.ColumnCount == 1 && range.RowCount == 1)
              {
                rangeInfo.IsCellLevel = true;
                // A single-cell name whose cell does not exist is left out of the list entirely. A
                // cell that exists but is blank is kept and flagged as empty.
                if (range.GetCellOrNull(0, 0) == null)
                {
                  continue;
                }

                var cellValueText = range.GetCellOrNull(0, 0).StringValue;
                if (string.IsNullOrEmpty(cellValueText) || string.IsNullOrEmpty(cellValueText.Trim()))
                {
                  rangeInfo.IsEmptyCellValue = true;
                }
                else
                {
                  rangeInfo.CellValueText = cellValueText;
                }
              }

              rangeInfos.Add(rangeInfo);
            }
          }
        }

        if (rangeInfos.Count == 0)
        {
          errorMessage = Strings.NoNamedRangesToLinkTo;
          return false;
        }

        if (errorMessage == null)
        {
          // Added this for code maintenance by refactoring and not allowing to add multiple excel name range
          // links to the same excel file. Let the user update the excel link. IT doesnt really matter as we
          // only support adding one link per excel name range till we have better support of updating links in
          // the UI.
          var matchedExistingLui = LinkUpdateInfos.FirstOrDefault(a => a.MyHeader.SpecialEquals(lui.MyHeader));
          if (matchedExistingLui != null)
          {
            LinkUpdateInfos.Remove(matchedExistingLui);
          }

          LinkUpdateInfos.Add(lui);
        }

        return errorMessage == null;
      }
      catch (Exception ex)
      {
        errorMessage = "Exception raised in getting the linkable range names from the Excel Document. Exp Message :" + ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Tries to create a folio property link and prepare the Designtemplate for insert.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="rangeName">Name of the range.</param>
    /// <param name="isFromTaggingParagraph">If set to <c>true</c> [is from tagging paragraph].</param>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>true if success</returns>
    public bool TryCreateLink(LibraryObjectHeader header, string rangeName, bool isFromTaggingParagraph, out string errorMessage)
    {
      try
      {
        if (DocumentDataManager.TheMgr.AllowDocumentLevelOperations(this.documentId) || DocumentData.MyDesignTemplate.IsSelectionCheckedOutToCurrentUser())
        {
          errorMessage = null;
          // A prior successful TryGetLinkableRangeNames call is required. With no entries and a
          // null header this indexer throws.
          var lui = this.LinkUpdateInfos[0];
          if (header != null)
          {
            lui = this.LinkUpdateInfos.FirstOrDefault(a => a.MyHeader.SpecialEquals(header));
          }

          if (lui == null)
          {
            throw new ApplicationException("Failed to find source.");
          }

          // Any earlier source and destination details on this entry are discarded, so the new
          // link is the only one saved from it.
          lui.MySourceLinkInfo.SourceLinks.Clear();
          lui.MySourceLinkInfo.DestinationLinks.Clear();
          var sourceDetail = new SourceExcelLinkDetail();
          sourceDetail.MyRangeName = rangeName;
          lui.MySourceLinkInfo.SourceLinks.Add(sourceDetail);
          lui.IsValid = true;

          if (this.IsTableLevelLink(lui, rangeName))
          {
            return this.TryCreateTableLevelLink(lui, rangeName, out errorMessage);
          }

          return this.TryCreateCellLevelLink(lui, rangeName, isFromTaggingParagraph, out errorMessage);
        }

        errorMessage = "Current Selection is not editable. Please check out the  current section before creating links";
        return false;
      }
      finally
      {
        // Workbooks and temporary documents can be large, so a collection is forced whether
        // creation succeeded or threw.
        GC.Collect();
      }
    }

    /// <summary>
    /// Tries to create a table level link from the named range.
    /// </summary>
    /// <param name="lui">The lui.</param>
    /// <param name="rangeName">Name of the range.</param>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>true if success</returns>
    private bool TryCreateTableLevelLink(LinkUpdateInfo lui, string rangeName, out string errorMessage)
    {
      errorMessage = null;
      var dTemplate = DocumentData.MyDesignTemplate;
      var wb = lui.AsposeWorkbook;
      var range = wb.Worksheets.GetRangeByName(rangeName);
      var nfcRowIds = new Dictionary<int, string>();
      var nfcColIds = new Dictionary<int, string>();
      var detailBlockId = string.Empty;

      this.GetExcelLinkIds(wb, rangeName, ref nfcRowIds, ref nfcColIds);
      var wordFileName = LocalCacheMgr.TheMgr.FindTempFilename(EXPORT_TEMP_WORDFILENAME, ".docx");

      // Link ids are checked before the merge test so that an unknown range name fails with the
      // "not found" exception first.
      if (this.DoesRangeHaveVerticallyMergedCells(lui, rangeName))
      {
        errorMessage = "Cannot create linked table as excel table has vertically merged cells";
        return false;
      }

      ErrorInfo errorInfo;
      // The three steps run in order and stop at the first failure. Folio properties are written
      // only after the table has been published into the document.
      if (this.ConvertExcelToWord(wb, wordFileName, rangeName, this.MyWordExporter, out errorInfo)
        && dTemplate.PublishExcelLink(rangeName, wordFileName, range, nfcRowIds, nfcColIds, ref detailBlockId, out errorInfo)
        && this.SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, wb, rangeName, range.Worksheet.Name, detailBlockId, out errorInfo))
      {
        return true;
      }

      errorMessage = "Failed to create linked table.  Error: ";
      if (errorInfo != null)
      {
        errorMessage = errorMessage + " ";
        errorMessage = errorMessage + errorInfo.ExceptionMsg;
      }

      return false;
    }

    /// <summary>
    /// Tries to create a cell level link from the named range.
    /// </summary>
    /// <param name="lui">The lui.</param>
    /// <param name="rangeName">Name of the range.</param>
    /// <param name="isFromTaggingParagraph">If set to <c>true</c> [is from tagging paragraph].</param>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>true if success</returns>
    private bool TryCreateCellLevelLink(LinkUpdateInfo lui, string rangeName, bool isFromTaggingParagraph, out string errorMessage)
    {
      errorMessage = null;
      var wb = lui.AsposeWorkbook;
      var range = wb.Worksheets.GetRangeByName(rangeName);
      var cellText = range.GetCellOrNull(0, 0).StringValue;
      if (cellText != null)
      {
        cellText = cellText.Trim();
      }

      ErrorInfo errorInfo = null;
      string cellId;
      if (DocumentData.MyDesignTemplate.TryCreateCellLevelLink(cellText, rangeName, isFromTaggingParagraph, out cellId))
      {
        if (this.SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, rangeName, range.Worksheet.Name, default(CellAddress), cellId, out errorInfo))
        {
          return true;
        }
      }

      errorMessage = "Failed to create link.";
      if (errorInfo != null)
      {
        errorMessage = errorMessage + " ";
        errorMessage = errorMessage + errorInfo.ToBriefString();
      }

      return false;
    }

    /// <summary>
    /// Updates the links.
    /// </summary>
    /// <param name="cancellationToken">The cancellation Token.</param>
    /// <param name="progressReporter">The progress Reporter.</param>
    /// <param name="linksToUpdate">The links to update.</param>
    /// <param name="wordExporter">The word exporter.</param>
    /// <returns>Status of each Update</returns>
    public List<LinkUpdateInfo> UpdateLinks(CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter, List<LinkedFolioInfo> linksToUpdate, object wordExporter)
    {
      // transfers linksToUpdate into LinkUpdateInfos. One LinkUpdateInfo per Excel source file.
      // Creates empty Status lists.
      this.LinkUpdateInfos = LinkUpdateInfo.BuildStatusInfo(linksToUpdate);

      var statusMessage = string.Empty;
      // Destinations whose word location no longer exists are dropped before counting, so the
      // progress total covers only links that can be refreshed.
      this.RemoveInvalidLinks();

      var totalNumberOfDestinationLinks = 0;

      var tableBlockIdsWithTableLevelLinks = new List<string>();
      foreach (var linkUpdateInfo in this.LinkUpdateInfos)
      {
        totalNumberOfDestinationLinks = totalNumberOfDestinationLinks + linkUpdateInfo.MySourceLinkInfo.DestinationLinks.Count;

        // iterate for each table block id, where there is a table level destination link, and for the associated content control,
        // remove and for saving on performance,
        var linkIdsForTables = new List<Guid>();
        foreach (SourceExcelLinkDetail sourceDetail in linkUpdateInfo.MySourceLinkInfo.SourceLinks)
        {
          if (sourceDetail.IsTableLink)
          {
            linkIdsForTables.Add(sourceDetail.MyId);
          }
        }

        foreach (DestinationWordLinkDetail destDetail in linkUpdateInfo.MySourceLinkInfo.DestinationLinks)
        {
          // Collects the blocks that hold table-level links. Their content controls are taken off
          // once up front instead of once per update.
          if (linkIdsForTables.Contains(destDetail.MySourceLinkId))
          {
            tableBlockIdsWithTableLevelLinks.Add(destDetail.MyBlockId);
          }
        }
      }

      var totalNumberOfDestinationLinksUpdated = 0;

      if (progressReporter != null)
      {
        statusMessage = string.Format("Total Links to Refresh : {0}", totalNumberOfDestinationLinks);
        progressReporter.Report(new ProgressStatus(statusMessage));
      }

      List<ReApplyContentControlInfo> linksByBlockIdsWithContentControlsRemoved = null;
      if (tableBlockIdsWithTableLevelLinks.Count > 0)
      {
        // Sections are cached before the content controls are removed. SetSectionInformation later
        // reads this cache to stamp orphaned items with their section.
        foreach (var tableBlockIdWithLinksRemoved in tableBlockIdsWithTableLevelLinks)
        {
          var contentSection = this.GetSection(tableBlockIdWithLinksRemoved);
          if (contentSection != null)
          {
            this.sectionByTableBlockId[tableBlockIdWithLinksRemoved] = contentSection;
          }
        }

        DocumentData.MyDesignTemplate.RemoveContentControlsForPerformance(tableBlockIdsWithTableLevelLinks, out linksByBlockIdsWithContentControlsRemoved);
      }

      // The finally block reapplies the removed content controls on every exit: normal completion,
      // cancellation or an exception.
      try
      {
        // Iterate through each LUI to update the values
        foreach (var lui in this.LinkUpdateInfos)
        {
          // Validity is reset per file, so a failure on one source file does not stop the others.
          lui.IsValid = true;
          // Sections held by another user, or unavailable, are recorded here so that their source
          // links are skipped below. Free sections are checked out to the current user.
          this.ValidateAllDestinationLocationsAreAvailableForUpdate(lui);
          if (lui.IsValid == false)
          {
            // Error text set by destination validation
            continue;
          }

          try
          {
            this.SetSourceExcelFileName(lui);
          }
          catch (ApplicationException ex)
          {
            Logger.LogException(ex);
          }

          if (lui.IsValid == false)
          {
            // Error text set by SetSourceExcelFilename
            continue;
          }

          this.OpenExcelUsingAspose(lui);
          if (lui.IsValid == false)
          {
            // Error text set by OpenExcelWorkbook
            continue;
          }

          // Iterate through each link and update the range names in Word
          foreach (SourceExcelLinkDetail sourceDetail in lui.MySourceLinkInfo.SourceLinks)
          {
            // A source link with any destination in a section the user cannot edit is skipped as a
            // whole, and no status entry is added for it.
            if (lui.SourceLinksSectionNotCheckedOut.Any(a => a.SourceLinkId == sourceDetail.MyId))
            {
              continue;
            }

            foreach (DestinationWordLinkDetail destDetail in lui.MySourceLinkInfo.DestinationLinks)
            {
              // Allow for cancel in the middle of update or refresh
              if (cancellationToken.IsCancellationRequested)
              {
                // On cancellation the results gathered so far are returned, and the finally block
                // still restores the content controls.
                return this.LinkUpdateInfos;
              }

              // Add source status from ValidateExcelAndWordData to CellStatusInfo
              if (destDetail.MySourceLinkId.Equals(sourceDetail.MyId))
              {
                totalNumberOfDestinationLinksUpdated++;
                statusMessage = string.Format(CultureInfo.CurrentCulture, Strings.WordRefreshLinkStatus, totalNumberOfDestinationLinksUpdated, totalNumberOfDestinationLinks);
                if (progressReporter != null)
                {
                  progressReporter.Report(new ProgressStatus(statusMessage));
                }

                // Update one cell - destination pair
                var result = new LinkUpdateInfo.LinkStatusDetail();
                result.MyStatus = LinkUpdateInfo.Status.Pending;
                result.SourceLinkId = sourceDetail.MyId;
                result.DestinationLinkId = destDetail.MyId;
                // A range name removed from the workbook fails only this pair. The loop continues
                // with the other links.
                if (!this.IsValidLink(lui, sourceDetail.MyRangeName))
                {
                  result.MyStatus = LinkUpdateInfo.Status.Failure;
                  result.Message = "Failed to find the source Range information";
                }
                else
                {
                  if (sourceDetail.IsTableLink)
                  {
                    // Destination formatting tries to keep the existing Word table and only
                    // refresh its values. Otherwise the table is rebuilt from the converted
                    // source.
                    var isDestinationFormatting = destDetail.UseDestinationFormating;
                    if (isDestinationFormatting)
                    {
                      string formattingMessage;
                      if (this.UpdateLinkTable_DestinationFormatting(lui, sourceDetail, destDetail, wordExporter, out formattingMessage))
                      {
                        result.MyStatus = LinkUpdateInfo.Status.Success;
                        result.DateLastUpdated = DateTime.UtcNow;
                        // A success may still carry a message, such as a request to review orphans
                        // or formatting. GetStatusMessage treats a message starting with "Success"
                        // as success.
                        if (!string.IsNullOrEmpty(formattingMessage))
                        {
                          result.Message = formattingMessage;
                        }
                      }
                      else
                      {
                        result.MyStatus = LinkUpdateInfo.Status.Failure;
                        result.Message = formattingMessage;
                      }
                    }
                    else
                    {
                      string message = null;
                      if (this.UpdateLinkTable(lui, sourceDetail, destDetail, wordExporter, ref message))
                      {
                        result.MyStatus = LinkUpdateInfo.Status.Success;
                        result.DateLastUpdated = DateTime.UtcNow;
                        if (!string.IsNullOrEmpty(message))
                        {
                          result.Message = message;
                        }
                      }
                      else
                      {
                        result.Message = message;
                        result.MyStatus = LinkUpdateInfo.Status.Failure;
                      }
                    }
                  }
                  else
                  {
                    string newWordData;
                    if (this.UpdateLinkCell(lui, sourceDetail, destDetail, out newWordData))
                    {
                      result.MyStatus = LinkUpdateInfo.Status.Success;
                      result.DateLastUpdated = DateTime.UtcNow;
                    }
                    else
                    {
                      result.Message = string.IsNullOrEmpty(newWordData) ? "Update cell level link failed." : newWordData;
                      result.MyStatus = LinkUpdateInfo.Status.Failure;
                    }
                  }
                }

                // Each pair's result is also written to the stored destination status. On failure
                // DateLastUpdated stays at its default.
                lui.MyLinkStatusDetails.Add(result);
                var folioDoc = DocumentDataManager.TheMgr.GetFolioProperties(this.documentId);
                folioDoc.MyLinks.SetDestinationStatus(result.DateLastUpdated, result.Message, result.DestinationLinkId);
              }
            }

            // Allow for cancel in the middle of update or refresh
            if (cancellationToken.IsCancellationRequested)
            {
              return this.LinkUpdateInfos;
            }
          }

          // Allow for cancel in the middle of update or refresh
          if (cancellationToken.IsCancellationRequested)
          {
            return this.LinkUpdateInfos;
          }
        }
      }
      finally
      {
        if (linksByBlockIdsWithContentControlsRemoved != null && linksByBlockIdsWithContentControlsRemoved.Count > 0)
        {
          DocumentData.MyDesignTemplate.ReApplyContentControl(linksByBlockIdsWithContentControlsRemoved);
        }
      }

      return this.LinkUpdateInfos;
    }

    /// <summary>
    /// Saves the excel linking to folio properties.
    /// </summary>
    /// <param name="lfi">The Link Folio info.</param>
    /// <param name="header">The header.</param>
    /// <param name="wb">The excel workbook.</param>
    /// <param name="rangeName">name of range</param>
    /// <param name="sheetName">name of sheet</param>
    /// <param name="detailBlockId">The detail block identifier.</param>
    /// <param name="errorInfo">The error Info.</param>
    /// <returns>bollean</returns>
    public bool SaveExcelLinkingToFolioProperties(LinkedFolioInfo lfi, LibraryObjectHeader header, Workbook wb, string rangeName, string sheetName, string detailBlockId, out ErrorInfo errorInfo)
    {
      var result = true;
      errorInfo = null;

      try
      {
        var range = wb.Worksheets.GetRangeByName(rangeName);
        var srcDetail = new SourceExcelLinkDetail();
        srcDetail.MyRangeName = rangeName;
        srcDetail.MySheetName = sheetName;

        // Aspose row and column indexes start at 0, while CellAddress is built 1-based. Example:
        // FirstRow 4 and FirstColumn 2 give (5, 3).
        srcDetail.MyTopLeftAddress = new CellAddress(range.FirstRow + 1, range.FirstColumn + 1);
        srcDetail.MyBottomRightAddress = new CellAddress(range.FirstRow + range.RowCount + 1, range.FirstColumn + range.ColumnCount + 1);
        this.BuildChangeSetItemsForLinkManagement(header, srcDetail, detailBlockId, lfi);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
        result = false;
        errorInfo = new ErrorInfo();
        errorInfo.ExceptionMsg = ex.Message;
      }

      return result;
    }

    /// <summary>
    /// Saves the excel linking to folio properties.
    /// </summary>
    /// <param name="lfi">The Link Folio info.</param>
    /// <param name="header">The header.</param>
    /// <param name="rangeName">name of range</param>
    /// <param name="sheetName">name of sheet</param>
    /// <param name="ca">The Cell Address</param>
    /// <param name="cellId">The friendly cell identifier.</param>
    /// <param name="errorInfo">Any error while inserting or updating folio info.</param>
    /// <returns>boolean</returns>
    public bool SaveExcelLinkingToFolioProperties(LinkedFolioInfo lfi, LibraryObjectHeader header, string rangeName, string sheetName, CellAddress ca, string cellId, out ErrorInfo errorInfo)
    {
      var result = true;
      errorInfo = null;
      try
      {
        var srcDetail = new SourceExcelLinkDetail();
        srcDetail.MyRangeName = rangeName;
        srcDetail.MySheetName = sheetName;
        srcDetail.MyTopLeftAddress = ca;
        // A cell-level link stores the same address as both corners.
        srcDetail.MyBottomRightAddress = ca;
        this.BuildChangeSetItemsForLinkManagement(header, srcDetail, cellId, lfi);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
        result = false;
        errorInfo = new ErrorInfo();
        errorInfo.ExceptionMsg = ex.Message;
      }

      return result;
    }

    /// <summary>
    /// Gets the excel link ids.
    /// </summary>
    /// <param name="wb">The workbook represented by the excel.</param>
    /// <param name="myRangeName">The range name to get the IDS.</param>
    /// <param name="nfcRowIds">The NFC row ids.</param>
    /// <param name="nfcColIds">The NFC col ids.</param>
    /// <exception cref="System.ApplicationException">Cannot update link. Failed to find briterel range name in the source document.</exception>
    public void GetExcelLinkIds(Workbook wb, string myRangeName, ref Dictionary<int, string> nfcRowIds, ref Dictionary<int, string> nfcColIds)
    {
      var rangeToConvert = wb.Worksheets.GetRangeByName(myRangeName);
      if (rangeToConvert == null)
      {
        throw new ApplicationException("Cannot update link. Failed to find briterel range name in the source document.");
      }

      var rowRowIds = new Dictionary<int, string>();
      var colRowIds = new Dictionary<int, string>();

      var endRow = rangeToConvert.FirstRow + rangeToConvert.RowCount;
      var i = rangeToConvert.FirstRow;
      var j = 0;
      // The offset j advances even for hidden rows. An id therefore names the same source row
      // across refreshes when rows around it are hidden or shown.
      while (i < endRow)
      {
        var mr = rangeToConvert.Worksheet.Cells.CheckRow(i);
        if (mr == null || !mr.IsHidden)
        {
          rowRowIds.Add(i, j.ToString(CultureInfo.InvariantCulture));
        }

        i++;
        j++;
      }

      var endCol = rangeToConvert.FirstColumn + rangeToConvert.ColumnCount;
      i = rangeToConvert.FirstColumn;
      j = 0;
      while (i < endCol)
      {
        // A column counts as hidden when its width is zero. DoesRangeHaveVerticallyMergedCells
        // uses the same rule so both see the same visible grid.
        if (rangeToConvert.Worksheet.Cells.GetColumnWidth(i) != 0)
        {
          colRowIds.Add(i, j.ToString(CultureInfo.InvariantCulture));
        }

        i++;
        j++;
      }

      // The dictionary is sorted by sheet index before numbering, so table positions follow sheet
      // order rather than insertion order.
      var sortedKeysRow = new List<int>(rowRowIds.Keys);
      sortedKeysRow.Sort();
      // Data rows are numbered from 2 because index 1 holds the table block id. Each value is the
      // row's offset inside the range, and hidden rows are skipped without reusing their offset.
      // Example: a range over sheet rows 5 to 8 with row 6 hidden gives {5:"0", 7:"2", 8:"3"},
      // which becomes {2:"0", 3:"2", 4:"3"}.
      var rowInt = 2; // start with 2 because the table blockid is index 1
      foreach (var key in sortedKeysRow)
      {
        nfcRowIds[rowInt++] = rowRowIds[key];
      }

      var sortedKeysCol = new List<int>(colRowIds.Keys);
      sortedKeysCol.Sort();
      // Columns are numbered from 1 because index 0 holds the table block id. Zero-width columns
      // are skipped the same way hidden rows are, so the ids stay tied to the column's offset in
      // the range.
      var colInt = 1; // start with 1 because the table blockid is index 0
      foreach (var key in sortedKeysCol)
      {
        nfcColIds[colInt++] = colRowIds[key];
      }
    }

    private bool IsValidLink(LinkUpdateInfo lui, string rangeName)
    {
      var wb = lui.AsposeWorkbook;
      var range = wb.Worksheets.GetRangeByName(rangeName);
      if (range != null)
      {
        return true;
      }

      return false;
    }

    private bool IsTableLevelLink(LinkUpdateInfo lui, string rangeName)
    {
      var wb = lui.AsposeWorkbook;

      var range = wb.Worksheets.GetRangeByName(rangeName);
      if (range != null)
      {
        if (range.ColumnCount == 1 && range.RowCount == 1)
        {
          return false;
        }

        return true;
      }

      return false;
    }

    private bool UpdateLinkTable(LinkUpdateInfo lui, SourceExcelLinkDetail sourceDetail, DestinationWordLinkDetail destDetail, object wordExporter, ref string message)
    {
      var result = false;
      try
      {
        // CurrentNoteBlock must be set, and the block must be a DetailTable. The old tags are read
        // by their Word row and column index.
        var detailLevelBlock = this.CurrentNoteBlock.GetNoteblockInfo().DetailLevelBlocks[destDetail.MyBlockId];
        var dt = detailLevelBlock as DetailTable;

        // update the range hashes for excel
        var nfcColIds = new Dictionary<int, string>();
        var nfcRowIds = new Dictionary<int, string>();
        var origNFCRowIds = new Dictionary<int, string>();
        var origNFCColIds = new Dictionary<int, string>();

        foreach (var dnfc in dt.GetRows())
        {
          origNFCRowIds[dnfc.Row] = dnfc.ExcelLinkId;
        }

        foreach (var dnfc in dt.GetColumns())
        {
          origNFCColIds[dnfc.Column] = dnfc.ExcelLinkId;
        }

        var dTemplate = DocumentData.MyDesignTemplate;
        var errorInfo = new ErrorInfo();
        lui.MyLocalWordFileName = LocalCacheMgr.TheMgr.FindTempFilename(EXPORT_TEMP_WORDFILENAME, ".docx");

        // New ids come from the current workbook. TryBuildNewDetailTable matches them against the
        // old ids to move tags to their new positions.
        this.GetExcelLinkIds(lui.AsposeWorkbook, sourceDetail.MyRangeName, ref nfcRowIds, ref nfcColIds);

        if (this.DoesRangeHaveVerticallyMergedCells(lui, sourceDetail.MyRangeName))
        {
          message = "Cannot update linked table as excel table has vertically merged cells";
          return false;
        }

        if (this.ConvertExcelToWord(lui.AsposeWorkbook, lui.MyLocalWordFileName, sourceDetail.MyRangeName, (IExcelLinkingWordConversion)wordExporter, out errorInfo))
        {
          var orphanedItemsFromRowsAndCols = new List<OrphanedItem>();
          DetailTable newDt;
          if (this.TryBuildNewDetailTable(dt, nfcRowIds, nfcColIds, origNFCRowIds, origNFCColIds, out newDt, ref message, ref orphanedItemsFromRowsAndCols))
          {
            if (dTemplate.DisplayRefreshedExcelLinkData(this.documentId, lui, sourceDetail, destDetail, nfcRowIds, nfcColIds, dt, ref newDt, out errorInfo))
            {
              if (this.SaveExcelLinkingToFolioProperties(lui.MySourceLinkInfo, lui.MyHeader, lui.AsposeWorkbook, sourceDetail.MyRangeName, sourceDetail.MySheetName, dt.MyNuggetFolioCache.Id.ToString(), out errorInfo))
              {
                // Section details are stamped on orphans only after the save succeeds.
                if (orphanedItemsFromRowsAndCols != null && orphanedItemsFromRowsAndCols.Count > 0)
                {
                  this.SetSectionInformation(destDetail.MyBlockId, orphanedItemsFromRowsAndCols);
                }

                result = true;
              }
              else
              {
                if (errorInfo != null)
                {
                  message = errorInfo.ToBriefString();
                }
                else
                {
                  message = "Unknown error in executing SaveExcelLinkingToFolioProperties";
                }

                result = false;
              }
            }
            else
            {
              if (errorInfo != null)
              {
                message = errorInfo.ExceptionMsg;
              }
              else
              {
                message = "Unknown error in executing DisplayRefreshedExcelLinkData";
              }

              result = false;
            }
          }
          else
          {
            result = false;
          }
        }
        else
        {
          if (errorInfo != null)
          {
            message = errorInfo.ExceptionMsg;
          }
          else
          {
            message = "Unknown error in executing ConvertExcelToWord";
          }

          message = errorInfo.ExceptionMsg;
          result = false;
        }
      }
      catch (Exception ex)
      {
        message = "Exception raised in updating table level link: " + ex.Message;
        result = false;
      }

      return result;
    }

    public bool ConvertExcelToWord(Workbook wb, string newFileName, string myRangeName, IExcelLinkingWordConversion wordExporter, out ErrorInfo errorInfo)
    {
      var result = true;
      errorInfo = null;

      try
      {
        var range = wb.Worksheets.GetRangeByName(myRangeName);

        var document = new Aspose.Words.Document();
        var builder = new DocumentBuilder(document);

        // SpacesToDecrement is replaced whenever it is null or holds entries, so every conversion
        // starts from an empty map.
        if (wordExporter.SpacesToDecrement == null || wordExporter.SpacesToDecrement.Count > 0)
        {
          wordExporter.SpacesToDecrement = new Dictionary<double, double>();
        }

        var table = wordExporter.GetDocumentPart(range.Worksheet, range, document, builder);
        builder.CurrentSection.Body.AppendChild(table);
        // A new Aspose.Words Document starts with one empty paragraph. It is removed so that the
        // exported file holds only the table.
        if (builder.CurrentSection.Body.GetChildNodes(NodeType.Any, false).Count > 1)
        {
          Node paragraph = builder.CurrentSection.Body.FirstChild; // this should be the empty paragraph
          if (!(paragraph is Aspose.Words.Tables.Table))
          {
            paragraph.Remove();
          }
        }

        // The temp file is the hand-off to PublishExcelLink or DisplayRefreshedExcelLinkData,
        // which read it by name.
        document.Save(newFileName);
      }
      catch (Exception exp)
      {
        Logger.LogException(exp);
        result = false;
        errorInfo = new ErrorInfo();
        errorInfo.ExceptionMsg = exp.Message;
      }

      return result;
    }

    /// <summary>
    /// Updates a cell level link 
    /// </summary>
    /// <param name="lui">lui</param>
    /// <param name="sourceDetail">source detail SourceExcelLinkDetail</param>
    /// <param name="destDetail">dest detail DestinationWordLinkDetail</param>
    /// <param name="errorMessage">error message</param>
    /// <returns>boolean</returns>
    private bool UpdateLinkCell(LinkUpdateInfo lui, SourceExcelLinkDetail sourceDetail, DestinationWordLinkDetail destDetail, out string errorMessage)
    {
      var range = lui.AsposeWorkbook.Worksheets.GetRangeByName(sourceDetail.MyRangeName);
      var result = true;
      errorMessage = null;
      if (range != null)
      {
        // Only single-cell ranges are written. A multi-cell range leaves the bookmark unchanged
        // and still reports success.
        if (range.ColumnCount == 1 && range.RowCount == 1)
        {
          var lText = string.Empty;

          if (range.GetCellOrNull(0, 0) != null)
          {
            lText = range.GetCellOrNull(0, 0).StringValue;
          }

          if (lText != null)
          {
            lText = lText.Trim();
          }

          // A blank or missing value writes "-" into the bookmark so that no stale value stays
          // visible. It is still reported as a failure.
          if (string.IsNullOrEmpty(lText))
          {
            lText = "-";
            errorMessage = "Cell update Error. Info in excel maybe null or empty. Verify accuracy of data.";
            result = false;
          }

          DocumentData.MyDesignTemplate.UpdateBookMarkValue(destDetail.MyBlockId, lText);
        }
      }

      return result;
    }

    /// <summary>
    /// Validates both excel and word sides and raises Error status in word if
    /// preconditions are not met.
    /// </summary>
    /// <param name="lui">The lui.</param>
    private bool ValidateAllDestinationLocationsAreAvailableForUpdate(LinkUpdateInfo lui)
    {
      var result = false;
      var destTemplate = DocumentData.MyDesignTemplate;
      var user = SessionManager.CurrentUser;

      foreach (DestinationWordLinkDetail destinationDetail in lui.MySourceLinkInfo.DestinationLinks)
      {
        var sectionId = destTemplate.GetParentSectionId(new Guid(destinationDetail.MyBlockId));
        // An empty section id means the block is document-level content, and validation moves on
        // to the next destination.
        if (sectionId == string.Empty) // user is working on doclevel content
        {
          result = true;
          continue;
        }

        var section = DocumentDataManager.TheMgr.GetContentSections(this.documentId).GetSectionById(new Guid(sectionId));
        // A section that cannot be found is treated as editable and validation moves on.
        if (section == null) // the system (Copy Footnotes) does not lock the section when copying footnote.  We should allow link copy when this happens.
        {
          result = true;
          continue;
        }

        // its checked out by the user
        if (section.IsLockedForEdit(user.UserName))
        {
          result = true;
          continue;
        }
        else if (section.IsUnavailableForEdit() || section.IsLockedForEditByOtherUser(user.UserName))
        {
          // Another user's lock does not fail the whole file. The link is only recorded so that
          // UpdateLinks skips it.
          this.AddLinksNotCheckedOut(lui, new Guid(destinationDetail.MyBlockId), destinationDetail.MySourceLinkId);

          continue;
        }
        else
        {
          var activityHeaders = new List<ActivityHeader>();
          activityHeaders.Add(new ActivityHeader(OperationType.EditContent, "Excel Linking refresh"));
          // A section no one holds is checked out to the current user with an edit activity before
          // its links are refreshed.
          var cd = new ContentData
          {
            Id = section.RecId,
            UserName = user.UserName,
            UserEmail = user.EmailAddress,
            Reason = "Excel Linking refresh",
            Locked = true,
            Index = section.Index,
            State = ActivityState.None,
            OperationType = OperationType.EditContent,
            Status = section.CurrentActivityInfo.ProgressionStatus,
            ActivityHeaders = activityHeaders,
          };

          DocumentDataManager.TheMgr.UpdateContentSection(this.documentId, cd);
        }

        result = true;
      }

      return result;
    }

    private void AddLinksNotCheckedOut(LinkUpdateInfo lui, Guid blockId, Guid sourceLinkId)
    {
      // The list is created lazily, so callers must allow for it being null when nothing was
      // recorded.
      if (lui.SourceLinksSectionNotCheckedOut == null)
      {
        lui.SourceLinksSectionNotCheckedOut = new List<LinkUpdateInfo.LinksNotCheckedOut>();
      }

      var link = new LinkUpdateInfo.LinksNotCheckedOut();
      link.BlockId = blockId;
      link.SourceLinkId = sourceLinkId;
      lui.SourceLinksSectionNotCheckedOut.Add(link);
    }

    /// <summary>
    /// Based on the file location, tries to find the file location and set the Full source excel file name.
    /// </summary>
    /// <param name="link">The Link  LinkUpdateInfo</param>
    private void SetSourceExcelFileName(LinkUpdateInfo link)
    {
      try
      {
        link.MyLocalExcelFileName = null;
        if (!string.IsNullOrEmpty(link.MyLocalExcelFileName))
        {
          return;
        }

        // Only rooted paths are supported. Relative locations throw, and the finally block then
        // marks the link invalid before the exception continues.
        if (Path.IsPathRooted(link.MySourceLinkInfo.MyHeader.ObjectRelativeLocation))
        {
          link.MyLocalExcelFileName = link.MySourceLinkInfo.MyHeader.GetObjectLocation();
        }
        else
        {
          throw new ApplicationException("Unsupported excel source location");
        }
      }
      finally
      {
        // Runs even when an exception is thrown, so the link is also flagged invalid when the
        // resolved file does not exist.
        if (string.IsNullOrEmpty(link.MyLocalExcelFileName) || !File.Exists(link.MyLocalExcelFileName))
        {
          link.Message = "Failed to find source document";
          link.IsValid = false;
        }
      }

      return;
    }

    /// <summary>
    /// Opens the Excel using the Aspose .Net library
    /// </summary>
    /// <param name="lui">The lui</param>
    /// <returns>true if could be opened</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2202:Do not dispose objects multiple times", Justification = "Reviewed. Suppression is OK here.")]
    public bool OpenExcelUsingAspose(LinkUpdateInfo lui)
    {
      try
      {
        var loadOptions = new Aspose.Cells.LoadOptions();
        // Default load options are used with no password. A protected workbook fails here.
        var wb = new Workbook(lui.MyLocalExcelFileName, loadOptions);

        lui.AsposeWorkbook = wb;
      }
      catch (CellsException cx)
      {
        // Aspose's "Invalid password." text is swapped for the resource message about
        // password-protected files. Other Cells errors are passed through as they are.
        lui.Message = cx.Message.Equals("Invalid password.", StringComparison.OrdinalIgnoreCase)
          ? string.Format(CultureInfo.CurrentCulture, StringResourceUtility.GetString("Crossfire.Linking.PasswordFilesNotSupported"), lui.MyLocalExcelFileName)
            : cx.Message;
        lui.IsValid = false;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks for vertical merged cells in the table that needs to be converted to a word table.
    /// </summary>
    /// <param name="lui">The lui.</param>
    /// <param name="rangeName">Name of the range.</param>
    /// <returns>True if vertical cells are merged. False if no vertical cells are merged</returns>
    public bool DoesRangeHaveVerticallyMergedCells(LinkUpdateInfo lui, string rangeName)
    {
      if (lui.AsposeWorkbook == null)
      {
        return false;
      }

      var workbook = lui.AsposeWorkbook;
      if (workbook == null)
      {
        return false;
      }

      // The range is looked up through the Names collection, unlike the rest of the class, which
      // uses GetRangeByName.
      var range = workbook.Worksheets.Names[rangeName].GetRange();
      if (range == null)
      {
        return false;
      }

      for (var i = range.FirstRow; i < range.FirstRow + range.RowCount; i++)
      {
        var mRow = range.Worksheet.Cells.CheckRow(i);
        // Hidden rows and zero-width columns are ignored, so a merge inside hidden parts does not
        // block linking.
        if (mRow == null || !mRow.IsHidden)
        {
          for (var j = range.FirstColumn; j < range.FirstColumn + range.ColumnCount; j++)
          {
            if (range.Worksheet.Cells.GetColumnWidth(j) != 0)
            {
              var cell = range.Worksheet.Cells[i, j];
              var mergedRange = cell.GetMergedRange();
              // Only merges spanning more than one row block linking. Horizontal merges are
              // allowed.
              if (mergedRange != null && mergedRange.RowCount > 1)
              {
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Updates the link table with destination formatting.
    /// </summary>
    /// <param name="lui">The lui.</param>
    /// <param name="sourceDetail">SourceExcelLinkDetail sourceDetail</param>
    /// <param name="destDetail">DestinationWordLinkDetail destDetail</param>
    /// <param name="wordExporter">Word Exporter</param>
    /// <param name="message">cell message</param>
    /// <returns>boolean indicating success</returns>
    private bool UpdateLinkTable_DestinationFormatting(LinkUpdateInfo lui, SourceExcelLinkDetail sourceDetail, DestinationWordLinkDetail destDetail, object wordExporter, out string message)
    {
      message = null;
      var result = false;
      try
      {
        /*** First verify that the source and destination rows/cols still match.
         If they don't, display a messagebox to the user asking if they want to proceed with a copy from
         Excel (destination formatting) to Word (source formatting).
         Display this messagebox only once per session. ***/
        var orphanedItemsFromDestinationFormating = new List<OrphanedItem>();
        var wb = lui.AsposeWorkbook;

        var rowRowIds = new Dictionary<int, string>();
        var colRowIds = new Dictionary<int, string>();

        this.GetExcelLinkIds(wb, sourceDetail.MyRangeName, ref rowRowIds, ref colRowIds);

        var detailLevelBlock = this.CurrentNoteBlock.GetNoteblockInfo().DetailLevelBlocks[destDetail.MyBlockId];
        var dt = detailLevelBlock as DetailTable;

        var existRowRowRegions = dt.GetRangeNameInfo(true);
        var existColRowRegions = dt.GetRangeNameInfo(false);
        var processUpdate = false;
        // If no id has moved, been added or been removed, the existing Word table keeps its
        // formatting and only its values are refreshed.
        if (!this.HasRowColChanges(rowRowIds, colRowIds, existRowRowRegions, existColRowRegions))
        {
          processUpdate = true;
        }
        else
        {
          WordTableChanges wtc;
          if (this.TryBuildWordTableChanges(rowRowIds, colRowIds, existRowRowRegions, existColRowRegions, out wtc))
          {
            // remove these extra rows
            if (!wtc.Any())
            {
              processUpdate = true;
            }
          }
        }

        if (processUpdate)
        {
          result = DocumentData.MyDesignTemplate.TryUpdateTableWithAsposeExcelData(dt, this.documentId, wb, sourceDetail.MyRangeName, rowRowIds, colRowIds, out message);
          if (result)
          {
            if (orphanedItemsFromDestinationFormating != null && orphanedItemsFromDestinationFormating.Count > 0)
            {
              this.SetSectionInformation(destDetail.MyBlockId, orphanedItemsFromDestinationFormating);
            }
          }
        }
        else
        {
          // The prompt is shown once per provider instance. The answer is reused for every later
          // table in the same refresh.
          if (this.showDestinationToSourceSwitchingMessage)
          {
            var resultToSwitch = ApplicationMessageBox.Show(Strings.WordUpdateFormatingLossWarning, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
            this.processDestinationToSourceSwitch = resultToSwitch == DialogResult.Yes;
            this.showDestinationToSourceSwitchingMessage = false;
          }

          if (!this.processDestinationToSourceSwitch)
          {
            orphanedItemsFromDestinationFormating.Clear();
            message = "Skipping table update due to changes in row or column structure.";
            return false;
          }
          else
          {
            message = "Success.  Review table formatting on word surface.";
            // Choosing Yes rebuilds the table with source formatting, which loses destination
            // tags, comments and query formulas.
            return this.UpdateLinkTable(lui, sourceDetail, destDetail, wordExporter, ref message);
          }
        }
      }
      catch (Exception ex)
      {
        message = "Exception raised : " + ex.Message;
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Determines whether any Row or Length changes that has to be handled by the table IDs.
    /// </summary>
    /// <param name="rowRowIds">The row row ids.</param>
    /// <param name="colRowIds">The col row ids.</param>
    /// <param name="existingRowIds">The existing row ids.</param>
    /// <param name="existingColIds">The existing col ids.</param>
    /// <returns>
    ///   <c>true</c> if [has row col changes] [the specified row row ids].
    /// </returns>
    private bool HasRowColChanges(Dictionary<int, string> rowRowIds, Dictionary<int, string> colRowIds, Dictionary<string, int> existingRowIds, Dictionary<string, int> existingColIds)
    {
      // Counts are compared first as a cheap check. Then each id must exist and sit at the same
      // index as before.
      if (rowRowIds.Count != existingRowIds.Count)
      {
        return true;
      }

      if (colRowIds.Count != existingColIds.Count)
      {
        return true;
      }

      // check to see if the same cell is updated or new cell is added or cell was deleted.
      foreach (var newRowKeyValuePair in rowRowIds)
      {
        int existingRowIndex;
        if (!existingRowIds.TryGetValue(newRowKeyValuePair.Value, out existingRowIndex))
        {
          return true;
        }

        // A row that only moved position still counts as a change, which sends destination
        // formatting to the structural path.
        if (existingRowIndex != newRowKeyValuePair.Key)
        {
          return true;
        }
      }

      foreach (var newColKeyVAluePair in colRowIds)
      {
        int existingColIndex;
        if (!existingColIds.TryGetValue(newColKeyVAluePair.Value, out existingColIndex))
        {
          return true;
        }

        if (existingColIndex != newColKeyVAluePair.Key)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Tries the build word Row and Column related changes.
    /// </summary>
    /// <param name="rowRowIds">The row row ids.</param>
    /// <param name="colRowIds">The col row ids.</param>
    /// <param name="existingRowIds">The existing row ids.</param>
    /// <param name="existingColRowIds">The existing col row ids.</param>
    /// <param name="wordTableChanges">The word table changes.</param>
    /// <returns>true if successful</returns>
    private bool TryBuildWordTableChanges(Dictionary<int, string> rowRowIds, Dictionary<int, string> colRowIds, Dictionary<string, int> existingRowIds, Dictionary<string, int> existingColRowIds, out WordTableChanges wordTableChanges)
    {
      wordTableChanges = new WordTableChanges();
      var newRowRowIds = new List<string>(rowRowIds.Values);
      var newColRowIds = new List<string>(colRowIds.Values);

      // The existing maps go from id to index and the new ones from index to id. Deletes are found
      // by id lookup in the new values.
      foreach (var mergedRowKeyValuePair in existingRowIds)
      {
        if (!newRowRowIds.Contains(mergedRowKeyValuePair.Key))
        {
          wordTableChanges.RowsToDelete.Add(mergedRowKeyValuePair.Value);
        }
      }

      // Cols to Delete.
      foreach (var existColRowKeyVal in existingColRowIds)
      {
        if (!newColRowIds.Contains(existColRowKeyVal.Key))
        {
          wordTableChanges.ColsToDelete.Add(existColRowKeyVal.Value);
        }
      }

      // Rows to Add
      foreach (var newRowRowKeyVal in rowRowIds)
      {
        int existRowRowIndex;
        if (!existingRowIds.TryGetValue(newRowRowKeyVal.Value, out existRowRowIndex))
        {
          wordTableChanges.RowsToAdd.Add(newRowRowKeyVal.Key);
        }
      }

      // Cols to add
      foreach (var newColRowKeyVal in colRowIds)
      {
        int existColRowIndex;
        if (!existingColRowIds.TryGetValue(newColRowKeyVal.Value, out existColRowIndex))
        {
          wordTableChanges.ColsToAdd.Add(newColRowKeyVal.Key);
        }
      }

      return wordTableChanges != null;
    }

    /// <summary>
    /// Tries to build the new detail table.
    /// </summary>
    /// <param name="oldDetailTable">The old detail table.</param>
    /// <param name="newRowIds">The new row ids.</param>
    /// <param name="newColIds">The new col ids.</param>
    /// <param name="oldRowIds">The old row ids.</param>
    /// <param name="oldColIds">The old col ids.</param>
    /// <param name="newDetailTable">The new detail table.</param>
    /// <param name="message">The message.</param>
    /// <param name="orphanedItems">The orphaned items.</param>
    /// <returns>a boolean indicating success</returns>
    internal bool TryBuildNewDetailTable(DetailTable oldDetailTable, Dictionary<int, string> newRowIds, Dictionary<int, string> newColIds, Dictionary<int, string> oldRowIds, Dictionary<int, string> oldColIds, out DetailTable newDetailTable, ref string message, ref List<OrphanedItem> orphanedItems)
    {
      // The old table is cloned because UpdateLocation changes the tags, and the caller's table
      // must stay intact for the display step.
      oldDetailTable = oldDetailTable.Clone() as DetailTable;
      newDetailTable = new DetailTable();
      newDetailTable.MyNuggetFolioCache = oldDetailTable.MyNuggetFolioCache;

      var placed = false;
      var newRowIndexById = new Dictionary<string, int>();
      var newColIndexById = new Dictionary<string, int>();
      foreach (var keyVal in newRowIds)
      {
        newRowIndexById[keyVal.Value] = keyVal.Key;
      }

      foreach (var keyVal in newColIds)
      {
        newColIndexById[keyVal.Value] = keyVal.Key;
      }

      var rowsFound = new List<string>();
      var colsfound = new List<string>();

      try
      {
        var moduleId = this.DocumentDataMgr.GetActiveDesignSheetInfo(this.documentId).SheetKey;

        foreach (var dnfc in oldDetailTable.AllNFCs)
        {
          placed = false;
          // A row tag sits at column 0 or below, a column tag at row 0 or below, and a cell has
          // both indexes positive. The block-level tag at 0,0 is skipped.
          if (dnfc.Row > 0 && dnfc.Column <= 0)
          {
            if (!string.IsNullOrEmpty(dnfc.ExcelLinkId) && newRowIndexById.ContainsKey(dnfc.ExcelLinkId))
            {
              // the row was found in this table, so mark it so.
              rowsFound.Add(dnfc.ExcelLinkId);

              // Now update the location of it.
              dnfc.UpdateLocation(newRowIndexById[dnfc.ExcelLinkId], dnfc.Column, moduleId);
              newDetailTable.SetNuggetFolioCache(dnfc.Row, dnfc.Column, dnfc);
              placed = true;
            }

            // else the row wasn't found, so it was removed from excel
          }
          else if (dnfc.Column > 0 && dnfc.Row <= 0)
          {
            if (!string.IsNullOrEmpty(dnfc.ExcelLinkId) && newColIndexById.ContainsKey(dnfc.ExcelLinkId))
            {
              // the row was found in this table, so mark it so.
              colsfound.Add(dnfc.ExcelLinkId);

              // Now update the location of it.
              dnfc.UpdateLocation(dnfc.Row, newColIndexById[dnfc.ExcelLinkId], moduleId);
              newDetailTable.SetNuggetFolioCache(dnfc.Row, dnfc.Column, dnfc);
              placed = true;
            }

            // else the col wasn't found, so it was removed from excel
          }
          else if (dnfc.Column > 0 && dnfc.Row > 0)
          {
            string oldColId;
            // A cell tag has no id of its own. Its old row and column ids are found first, then
            // mapped to their new positions.
            if (oldRowIds.TryGetValue(dnfc.Row, out var oldRowId))
            {
              if (oldColIds.TryGetValue(dnfc.Column, out oldColId))
              {
                if (newRowIndexById.ContainsKey(oldRowId) && newColIndexById.ContainsKey(oldColId))
                {
                  // Now update the location of it.
                  dnfc.UpdateLocation(newRowIndexById[oldRowId], newColIndexById[oldColId], moduleId);
                  newDetailTable.SetNuggetFolioCache(dnfc.Row, dnfc.Column, dnfc);
                  placed = true;
                }

                // else the row or col was removed from excel
              }
            }
          }
          else
          {
            continue;
          }

          // Unmatched query tags become orphaned items so the user can still see them. Other
          // unmatched tags are dropped.
          if (!placed)
          {
            if (dnfc.IsQueryNFC())
            {
              var orphanNFCs = dnfc.Clone() as DocumentNuggetFolioCache;
              // The link id is cleared on the orphan copy so that it cannot match a row or column
              // in a later refresh.
              orphanNFCs.ExcelLinkId = string.Empty; // clear the link ID to prevent confusion with other links

              var orphanItem = DocumentData.MyDesignTemplate.BuildOrphanedItem(orphanNFCs, oldDetailTable.BlockId, this.DocumentDataMgr.GetContentSections(this.documentId));
              orphanedItems.Add(orphanItem);
            }
          }
        }

        if (orphanedItems != null && orphanedItems.Count > 0)
        {
          // As with the formatting prompt, the answer is asked once per instance and reused for
          // every table in the refresh.
          if (this.showLosingTagsMessage)
          {
            var result = ApplicationMessageBox.Show(Strings.WordMissingNamedRangesWarning, MessageBoxButtons.YesNo);
            this.processEvenIfTagsAreLost = result == DialogResult.Yes;
            this.showLosingTagsMessage = false;
          }

          if (!this.processEvenIfTagsAreLost)
          {
            orphanedItems.Clear();
            message = "Skipping table update to preserve the existing row and column tags and Comments.";
            return false;
          }
          else
          {
            // A message already set by the caller means the formatting path also ran, so the text
            // mentions formatting as well.
            if (string.IsNullOrEmpty(message))
            {
              message = "Success.  Review tables for orphan tags and comments.";
            }
            else
            {
              message = "Success.  Review tables for formatting and orphan tags and comments.";
            }
          }
        }

        // next add all known those NFC that are new (not matched to an old location, from excel) into the list
        // this handles adding.
        foreach (var keyVal in newRowIds)
        {
          // Any row or column id with no matching old tag gets a fresh tag carrying that id. This
          // is how new source rows and columns appear.
          if (!rowsFound.Contains(keyVal.Value))
          {
            var newNFC = new DocumentNuggetFolioCache(keyVal.Key, 0, moduleId);
            newNFC.ExcelLinkId = keyVal.Value;
            newDetailTable.SetNuggetFolioCache(newNFC.Row, newNFC.Column, newNFC);
          }
        }

        foreach (var col in newColIds)
        {
          if (!colsfound.Contains(col.Value))
          {
            var newNFC = new DocumentNuggetFolioCache(0, col.Key, moduleId);
            newNFC.ExcelLinkId = col.Value;
            newDetailTable.SetNuggetFolioCache(newNFC.Row, newNFC.Column, newNFC);
          }
        }
      }
      catch (Exception exp)
      {
        Logger.LogException(exp);
        message = exp.Message;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Transforms LinkUpdateInfo class to LinkedFolioDisplayInfo. Emitting from the UI.
    /// </summary>
    /// <param name="luis">The LuiDisplayInfo</param>
    /// <returns>List LinkedFolioDisplayInfo</returns>
    public List<LinkedFolioDisplayInfo> TransformLinkUpdateToLinkDisplay(List<LinkUpdateInfo> luis)
    {
      var lfdis = new List<LinkedFolioDisplayInfo>();
      foreach (var lui in luis)
      {
        foreach (SourceExcelLinkDetail seld in lui.MySourceLinkInfo.SourceLinks)
        {
          var destinationLinks = lui.MySourceLinkInfo.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).ToList();
          foreach (DestinationWordLinkDetail dest in destinationLinks)
          {
            var lfdi = new LinkedFolioDisplayInfo();
            // The status is matched by source link only, so every destination of one source shows
            // the first status found.
            var linkStatus = lui.MyLinkStatusDetails.FirstOrDefault(a => a.SourceLinkId == seld.MyId);
            lfdi.BlockId = new Guid(dest.MyBlockId);
            lfdi.LinkFolioId = lui.MySourceLinkInfo.MyId;
            lfdi.SourceId = seld.MyId;
            // An empty location or "Source Files" is shown as "Sharepoint". Any other location is
            // shown as it is.
            lfdi.ObjectRelativeLocation = lui.MyHeader.ObjectRelativeLocation == string.Empty || lui.MyHeader.ObjectRelativeLocation == "Source Files" ? "Sharepoint" : lui.MyHeader.ObjectRelativeLocation;
            lfdi.ObjectName = lui.MyHeader.ObjectName;
            lfdi.MyRangeName = seld.MyRangeName;

            if (linkStatus != null)
            {
              // convert from UTC time to local time
              lfdi.DateLastUpdated = linkStatus.DateLastUpdated.ToLocalTime();

              // An empty success message is replaced with "Success" so that GetStatusMessage
              // counts it as a success.
              if (linkStatus.MyStatus == LinkUpdateInfo.Status.Success && string.IsNullOrEmpty(linkStatus.Message))
              {
                linkStatus.Message = LinkUpdateInfo.Status.Success.ToString();
              }

              lfdi.Message = linkStatus.Message;
            }
            else
            {
              // This is when Grid data is not populated during Initial Open of Lms.
              lfdi.Message = lui.Message;
            }

            if (!seld.IsTableLink)
            {
              // Cell-level links have no formatting choice and always show as Destination.
              lfdi.FormattingOption = CrossfireLinkingFormatting.Destination.ToString();
            }
            else
            {
              lfdi.FormattingOption = dest.UseDestinationFormating ? CrossfireLinkingFormatting.Destination.ToString() : CrossfireLinkingFormatting.Source.ToString();
            }

            lfdi.MySectionName = this.GetSectionName(new Guid(dest.MyBlockId));
            lfdi.Location = seld.IsTableLink ? CrossfireLinkingLocation.Table.ToString() : CrossfireLinkingLocation.Paragraph.ToString();
            lfdis.Add(lfdi);
          }
        }
      }

      return lfdis;
    }

    /// <summary>
    /// Transforms LinkedFolioInfo class to LinkedFolioDisplayInfo. Emitting from the UI.
    /// </summary>
    /// <param name="lfis">List of LinkedFolioInfo</param>
    /// <returns>List of LinkedFolioDisplayInfo</returns>
    public List<LinkedFolioDisplayInfo> TransformLinkInfoToLinkDisplay(List<LinkedFolioInfo> lfis)
    {
      var lfdis = new List<LinkedFolioDisplayInfo>();
      foreach (var lfi in lfis)
      {
        foreach (SourceExcelLinkDetail seld in lfi.SourceLinks)
        {
          var destinationLinks = lfi.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).ToList();
          foreach (DestinationWordLinkDetail dest in destinationLinks)
          {
            var lfdi = new LinkedFolioDisplayInfo();
            lfdi.BlockId = new Guid(dest.MyBlockId);
            lfdi.LinkFolioId = lfi.MyId;
            lfdi.SourceId = seld.MyId;
            lfdi.ObjectRelativeLocation = lfi.MyHeader.ObjectRelativeLocation == string.Empty || lfi.MyHeader.ObjectRelativeLocation == "Source Files" ? "Sharepoint" : lfi.MyHeader.ObjectRelativeLocation;
            lfdi.ObjectName = lfi.MyHeader.ObjectName;
            lfdi.MyRangeName = seld.MyRangeName;

            // convert from UTC time to local time
            lfdi.DateLastUpdated = dest.DateLastUpdate.ToLocalTime();
            lfdi.Message = dest.MyStatus;
            if (!seld.IsTableLink)
            {
              lfdi.FormattingOption = CrossfireLinkingFormatting.Destination.ToString();
            }
            else
            {
              lfdi.FormattingOption = dest.UseDestinationFormating ? CrossfireLinkingFormatting.Destination.ToString() : CrossfireLinkingFormatting.Source.ToString();
            }

            lfdi.MySectionName = this.GetSectionName(new Guid(dest.MyBlockId));
            lfdi.Location = seld.IsTableLink ? CrossfireLinkingLocation.Table.ToString() : CrossfireLinkingLocation.Paragraph.ToString();
            lfdis.Add(lfdi);
          }
        }
      }

      return lfdis;
    }

    /// <summary>
    /// Gets an indicator whether any LinkUpdateInfo has error.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    /// <returns>True, if there are any errors in LinkUpdateInfo.Status.</returns>
    public bool HasErrors(out string errorMessage)
    {
      errorMessage = null;

      // Stops at the first invalid file or non-success status and returns that message, which may
      // be null.
      foreach (var lui in this.LinkUpdateInfos)
      {
        if (lui.IsValid == false)
        {
          errorMessage = lui.Message;
          return true;
        }

        foreach (var luiStatus in lui.MyLinkStatusDetails)
        {
          if (luiStatus.MyStatus != LinkUpdateInfo.Status.Success)
          {
            errorMessage = luiStatus.Message;
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Gets a status message.
    /// </summary>
    /// <param name="linkedFolioDisplayInfos">A list of the linked folio display information.</param>
    /// <returns>
    /// A status message if obtained successfully.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">linkedFolioDisplayInfos.</exception>
    public static string GetStatusMessage(IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
    {
      if (linkedFolioDisplayInfos == null)
      {
        throw new ArgumentNullException("linkedFolioDisplayInfos");
      }

      // Any non-empty message not starting with "Success" marks the whole set as an error. Empty
      // messages count as success.
      if (linkedFolioDisplayInfos.Any(linkedFolioDisplayInfo => !string.IsNullOrEmpty(linkedFolioDisplayInfo.Message) && !linkedFolioDisplayInfo.Message.StartsWith(LinkUpdateInfo.Status.Success.ToString(), StringComparison.CurrentCulture)))
      {
        return StringResources.Crossfire_LinkingError;
      }

      return StringResources.Crossfire_LinkingSuccess;
    }

    /// <summary>
    /// Gets a status message.
    /// </summary>
    /// <returns>The status message string.</returns>
    public string GetStatusMessage()
    {
      var message = StringResources.Crossfire_LinkingAllSuccess;
      var errorMessage = string.Empty;

      if (this.HasErrors(out errorMessage))
      {
        // A failure with a null message is reported as an unknown error rather than a linking
        // error.
        message = errorMessage == null ? StringResources.Crossfire_LinkingUpdateLinkUnknownError : StringResources.Crossfire_LinkingError;
      }
      else
      {
        // No errors and no entries means nothing was left to refresh after invalid links were
        // removed.
        if (this.LinkUpdateInfos.Count == 0)
        {
          message = StringResources.Crossfire_LinkingNoValidLinks;
        }
      }

      return message;
    }

    /// <summary>
    /// Returns the color of the status message.
    /// </summary>
    /// <returns>The color of the status message.</returns>
    public Color GetStatusMessageColor()
    {
      var result = Color.Blue;
      string errorMessage;
      if (this.HasErrors(out errorMessage))
      {
        // A failure with a null message keeps the colour blue.
        if (errorMessage != null)
        {
          result = Color.Red;
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the color of the status message.
    /// </summary>
    /// <param name="linkedFolioDisplayInfos">The linked folio display infos.</param>
    /// <returns>The color of the status message.</returns>
    public static Color GetStatusMessageColor(IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
    {
      var result = Color.Blue;
      // The colour depends on an exact match with the success resource string.
      if (GetStatusMessage(linkedFolioDisplayInfos) != StringResourceUtility.GetString("Crossfire.LinkingSuccess"))
      {
        result = Color.Red;
      }

      return result;
    }

    /// <summary>
    /// If only the First Column is linked in the Excel to Word,
    /// it filters out the other link information so that only the linked tags are maintained in the LinkUpdateInfo before updating the links.
    /// </summary>
    private void RemoveInvalidLinks()
    {
      var newLuis = new List<LinkUpdateInfo>();
      foreach (var lui in this.LinkUpdateInfos)
      {
        var newSources = new List<SourceLinkDetailBase>();
        var newDestinations = new List<DestinationLinkDetailBase>();
        foreach (SourceExcelLinkDetail source in lui.MySourceLinkInfo.SourceLinks)
        {
          var valid = false;
          foreach (DestinationWordLinkDetail dest in lui.MySourceLinkInfo.DestinationLinks)
          {
            if (dest.MySourceLinkId.Equals(source.MyId))
            {
              var f = false;
              // A destination is kept only if its block still exists in the document. A source
              // with no surviving destination is dropped, and so is a file with no sources left.
              f = DocumentData.MyDesignTemplate.IsValidWordLocation(new Guid(dest.MyBlockId));

              if (f)
              {
                valid = true;
                newDestinations.Add(dest);
              }
            }
          }

          if (valid)
          {
            newSources.Add(source);
          }
        }

        lui.MySourceLinkInfo.SourceLinks = newSources;
        lui.MySourceLinkInfo.DestinationLinks = newDestinations;
        if (lui.MySourceLinkInfo.SourceLinks.Count > 0)
        {
          newLuis.Add(lui);
        }
      }

      this.LinkUpdateInfos = newLuis;
    }

    /// <summary>
    /// for each orphanedItems, gets the section information that corresponds to the blockId provided.
    /// </summary>
    /// <param name="blockId">blockId of the table in DetailLevelBlocks</param>
    /// <param name="orphanedItems">List of OrphanedItem</param>
    private void SetSectionInformation(string blockId, List<OrphanedItem> orphanedItems)
    {
      if (orphanedItems == null || orphanedItems.Count == 0 || string.IsNullOrEmpty(blockId))
      {
        return;
      }

      ContentSection contentSection;
      // Uses only the sections cached during UpdateLinks. Outside a refresh, orphans get no
      // section details.
      if (this.sectionByTableBlockId.TryGetValue(blockId, out contentSection) && contentSection != null)
      {
        foreach (var oi in orphanedItems)
        {
          oi.SectionName = contentSection.Name;
          oi.OriginalRegion.MyBlockKeyWCF.SectionId = contentSection.ParentId;
        }
      }
    }

    /// <summary>
    /// Remove invalid links and save it
    /// </summary>
    public void RemoveInvalidFolioPropertyLinks()
    {
      var linksWithDestinations = new Dictionary<string, Guid>();
      var wfwDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(this.documentId);

      // Delete Invalid Links From Folio Properties
      foreach (var linkFolioInfo in wfwDocumentData.MyFolioProperties.MyLinks.MyLinks)
      {
        foreach (DestinationWordLinkDetail destination in linkFolioInfo.DestinationLinks)
        {
          if (!DocumentData.MyDesignTemplate.IsValidWordLocation(new Guid(destination.MyBlockId)))
          {
            // Dictionary.Add throws if the same block id appears twice among invalid destinations.
            linksWithDestinations.Add(destination.MyBlockId, linkFolioInfo.MyId);
          }
        }
      }

      // Deletion happens after the scan so the collection is not changed while it is being
      // enumerated.
      foreach (var linkWithDestination in linksWithDestinations)
      {
        wfwDocumentData.MyFolioProperties.MyLinks.DeleteLink(linkWithDestination.Key, linkWithDestination.Value);
      }
    }

    /// <summary>
    /// Gets the name of the section a destination table is contained in.
    /// </summary>
    /// <param name="blockId">The blockId.</param>
    /// <returns>
    /// The name of section containing this block or an empty string.
    /// </returns>
    private string GetSectionName(Guid blockId)
    {
      var result = string.Empty;
      var parentSection = DesignTemplate.GetParentSectionId(blockId);
      if (parentSection != string.Empty)
      {
        var matchingSection = DocumentDataManager.TheMgr.GetContentSections(this.documentId).GetSectionById(new Guid(parentSection));
        if (matchingSection != null)
        {
          result = matchingSection.Name;
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the section wherein a destination table exists.
    /// </summary>
    /// <param name="blockId">The blockId.</param>
    /// <returns>
    /// A <see cref="ContentSection"/> if foun; otherwise, <c>null</c>.
    /// </returns>
    private ContentSection GetSection(string blockId)
    {
      var parentSection = DesignTemplate.GetParentSectionId(new Guid(blockId));
      if (parentSection != string.Empty)
      {
        return DocumentDataManager.TheMgr.GetContentSections(this.documentId).GetSectionById(new Guid(parentSection));
      }

      return null;
    }

    /// <summary>
    /// Changes the folio property link formatting
    /// </summary>
    /// <param name="blockId">The blockId.</param>
    /// <param name="linkFolioId">The link folio id.</param>
    /// <param name="sourceId">The source id.</param>
    /// <param name="newFormat">The new format.</param>
    public void ChangeFormatting(Guid blockId, Guid linkFolioId, Guid sourceId, string newFormat)
    {
      var wfwDocumentData = DocumentDataManager.TheMgr.GetWordDocumentData(this.documentId);
      LinkedFolioInfo linkedFolioInfo;
      wfwDocumentData.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateBySourceId(sourceId, out linkedFolioInfo);
      if (linkedFolioInfo != null)
      {
        var detailBlockInfo = linkedFolioInfo.DestinationLinks.SingleOrDefault(a => a.Found(blockId.ToString())) as DestinationWordLinkDetail;
        if (detailBlockInfo != null)
        {
          // Only the exact text "Destination" turns on destination formatting. Any other value
          // selects source formatting.
          detailBlockInfo.UseDestinationFormating = (newFormat == "Destination");
          wfwDocumentData.MyFolioProperties.MyLinks.UpdateDestination(detailBlockInfo, linkFolioId, sourceId);
          // Marks the document unsaved so that the change is persisted.
          DesignTemplate.SetDocumentSaved(this.documentId, false);
        }
      }
    }

    /// <summary>
    /// Determines whether [is section locked for edit by current user] [the specified block identifier].
    /// </summary>
    /// <param name="blockId">The block identifier.</param>
    /// <returns>true if sec is locked by the current user</returns>
    public bool IsSectionLockedForEditByCurrentUser(Guid blockId)
    {
      var result = false;

      var parentSection = DesignTemplate.GetParentSectionId(blockId);
      // Document-level blocks follow the document-level permission. A block whose section cannot
      // be found is treated as editable.
      if (parentSection == string.Empty)
      {
        result = DocumentDataManager.TheMgr.AllowDocumentLevelOperations(this.documentId);
      }
      else
      {
        var section = DocumentDataManager.TheMgr.GetContentSections(this.documentId).GetSectionById(new Guid(parentSection));
        if (section == null)
        {
          result = true;
        }
        else if (section.IsLockedBy(SessionManager.CurrentUser.UserName))
        {
          result = true;
        }
      }

      return result;
    }

    /// <summary>
    /// This routine adds links to both the LinkStatusInfo and the FolioProperties object.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="source">The source.</param>
    /// <param name="nfcId">The NFC id.</param>
    /// <param name="lfi">The source folio info.</param>
    public void BuildChangeSetItemsForLinkManagement(LibraryObjectHeader header, SourceExcelLinkDetail source, string nfcId, LinkedFolioInfo lfi)
    {
      // The stored MyPassword value is passed to AddLink as the lookup location.
      var lookupLocation = lfi == null ? string.Empty : lfi.MyPassword;
      var detailBlockKey = new DetailBlockKey() { NoteblockId = "DocumentNoteBlock", DetailBlockId = nfcId };
      DestinationWordLinkDetail dwld = null;
      if (lfi != null)
      {
        dwld = lfi.DestinationLinks.FirstOrDefault(a => a.Found(nfcId)) as DestinationWordLinkDetail;
      }

      var regionKey = new RegionKey(detailBlockKey, "Document");
      regionKey.MyBlockKey.SectionId = DesignTemplate.GetParentSectionId(new DetailBlockKey(regionKey.MyBlockKey));
      var folioLinks = new FolioLinks();
      // An existing destination for this block is reused and re-pointed at the new source, so a
      // block never gets a second destination entry.
      if (dwld != null)
      {
        dwld.MySourceLinkId = source.MyId;
        folioLinks.AddLink(header, source, dwld, lookupLocation);
      }
      else
      {
        folioLinks.AddLink(header, source, nfcId, lookupLocation);
      }

      // The link is first added to a scratch collection. If that adds nothing, the document's
      // folio properties are left untouched.
      if (folioLinks.MyLinks.Count == 0)
      {
        return;
      }

      // Build a pool object so we can append it to the target FolioProperties...
      var folioProperties = DocumentDataManager.TheMgr.GetFolioProperties(this.documentId);
      if (folioProperties != null)
      {
        if (folioProperties.MyLinks == null)
        {
          folioProperties.MyLinks = new FolioLinks();
        }

        if (dwld != null)
        {
          folioProperties.MyLinks.AddLink(header, source, dwld, lookupLocation);
        }
        else
        {
          folioProperties.MyLinks.AddLink(header, source, nfcId, lookupLocation);
        }
      }
    }

    /// <summary>
    /// Opens the file in excel.
    /// </summary>
    /// <param name="FullName">name of file to open</param>
    public static void OpenFileInExcel(string FullName)
    {
      // Get name of excel exe to start with
      var localPath = Process.GetCurrentProcess().MainModule.FileName.ToLower();
      // Excel's path is derived from the host process path by swapping the exe name. This only
      // works when the host is Word installed beside Excel.
      localPath = localPath.Replace("winword.exe", "excel.exe");
      var process = new Process();
      var processStartInfo = new ProcessStartInfo(localPath, " \"" + FullName + "\"");
      processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
      process.StartInfo = processStartInfo;
      try
      {
        // Failures to start the process are ignored, so the caller gets no feedback.
        process.Start();
      }
      catch
      {
        // ignore any fails to open
      }
    }

    /// <summary>
    /// Range info for an Excel range
    /// </summary>
    public class ExcelRangeInfo : IComparable<ExcelRangeInfo>
    {
      /// <summary>
      /// The name of the range.
      /// </summary>
      public string RangeName;

      /// <summary>
      /// The name of the sheet to which this range belongs.
      /// </summary>
      public string SheetName;

      /// <summary>
      /// The description of the range.
      /// </summary>
      public string Description;

      /// <summary>
      /// A value indicating whether this range is a cell-level link.
      /// </summary>
      public bool IsCellLevel;

      /// <summary>
      /// A value indicating whether the cell value is empty.
      /// </summary>
      public bool IsEmptyCellValue;

      /// <summary>
      /// The cell value.
      /// </summary>
      public string CellValueText;

      /// <summary>
      /// Compares to other object.
      /// </summary>
      /// <param name="other">The other.</param>
      /// <returns>int value indicating compare results</returns>
      public int CompareTo(ExcelRangeInfo other)
      {
        // The culture-sensitive string comparison is used. A null RangeName throws.
        return this.RangeName.CompareTo(other.RangeName);
      }
    }
  }
}
