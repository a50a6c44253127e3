namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.Services.Properties;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// A service for servicing user paste interactions. This class is not thread-safe.
    /// </summary>
    public class PasteDefinitionService
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasteDefinitionService"/> class.
        /// </summary>
        /// <param name="workbookClient">The workbook containing the report definition.</param>
        /// <param name="applicationSession">The application session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="clipboardClient">The clipboard client.</param>
        public PasteDefinitionService(IWorkbookClient workbookClient, ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient, IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));
            this.applicationSettings = this.applicationClient.ApplicationSettings;
            this.documentManager = this.applicationSession.DocumentManager;
        }

        /// <summary>
        /// Paste the definitions found in the <paramref name="info"/> at the <paramref name="locations"/>.
        /// </summary>
        /// <param name="info">The <see cref="CopyDefinitionInfo"/> containing the definitions.</param>
        /// <param name="locations">The location information of where the definitions should be pasted.</param>
        public void Paste(CopyDefinitionInfo info, IEnumerable<ILocationInfo> locations)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // The null check on locations comes before ordering, because OrderBy would throw on
            // null.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            try
            {
                TimingEventSource.Log.EventStarted(EventType.Paste, string.Empty);

                DataInstance dataInstance = null;

                // Retain reports copied from the active workbook (regardless of whether or not that workbook is loaded in the data session)
                DataSession ds = this.applicationSession.GetDataSession(this.workbookClient.Identity);
                dataInstance = ds.DataInstance;

                // We want to iterate through the locations in worksheet order: left to right, and top to bottom.
                locations = locations.OrderBy(LocationHelper.GetCellAddress);

                // First pass validation
                RuleResult result = this.Validate(locations, info);

                // Invalid results are not reported from here. Whatever reporting happens must live
                // in the rules or in the caller.
                if (!result.IsValid)
                {
                    // Do not paste and return
                    return;
                }

                // This runs after validation so the instance prompt is shown only for a paste that
                // can proceed. Declining it cancels the paste.
                if (!this.UpdateCopyDefinitionInstances(info, dataInstance))
                {
                    return;
                }

                Document document;

                // Create the reporting sheet if it doesn't exist
                if (!this.documentManager.TryGet(this.workbookClient.GetDocumentId(), out document))
                {
                    // This code path will not place into a loaded book, so use GetValidReportDate() to get the latest loaded or fetched date
                    DateTime date = ApplyReportPartContentHelper.GetValidReportDate(this.documentManager, ds, this.applicationClient);

                    document = this.documentManager.GetOrCreateReportingDocument(this.workbookClient, date, new ReportInstanceInfo(ds.DataInstance), this.applicationSettings);
                }

                TimingEventSource.Log.SubEventStarted(EventType.Paste, EventType.PopulateReportPartContent, string.Empty);

                // ToDictionary throws if two copied definitions resolve to the same cell address.
                Dictionary<CellAddress, ReportPartContent> sourceAddresses = info.ReportDefinitions.ToDictionary(d => d.LocationInfo.GetCellAddress(), d => d);
                IEnumerable<CellAddress> destinationAddresses = locations.Select(LocationHelper.GetCellAddress);

                // The mapping is lazy, so Any, CopyOverExistingData and ApplyData each enumerate
                // it afresh.
                IEnumerable<(CellAddress, CellAddress)> mapping = GetMapping(sourceAddresses.Keys, destinationAddresses);

                TimingEventSource.Log.SubEventCompleted(EventType.Paste, EventType.PopulateReportPartContent, string.Empty);

                // An empty mapping, or the user declining the overwrite or hierarchy prompts, ends
                // the paste with nothing applied.
                if (!mapping.Any() || !this.CopyOverExistingData(this.workbookClient, document, this.documentManager, mapping.Select(r => r.Item2)))
                {
                    return;
                }

                this.ApplyPasteContent(document, sourceAddresses, mapping);
            }
            finally
            {
                // The timing event is always closed, including on early returns and exceptions.
                TimingEventSource.Log.EventCompleted(EventType.Paste, string.Empty);
            }
        }

        // This function applies data and refreshes the display
        private void ApplyPasteContent(
            Document document,
            Dictionary<CellAddress, ReportPartContent> sourceAddresses,
            IEnumerable<(CellAddress, CellAddress)> result)
        {
            InsertRemoveReportPartContentActionFactory acitonFactory = new InsertRemoveReportPartContentActionFactory(this.documentManager, document);
            Dictionary<IWorksheetClient, List<Location>> criteriaLocations = new Dictionary<IWorksheetClient, List<Location>>();

            this.ApplyData(document, sourceAddresses, result, acitonFactory, criteriaLocations);

            ContentService service = new ContentService(this.applicationSession.GetDataSession(this.workbookClient.Identity), document);
            foreach (KeyValuePair<IWorksheetClient, List<Location>> locationMap in criteriaLocations)
            {
                // Sheets with no pasted criteria have nothing to refresh.
                if (locationMap.Value.Count > 0)
                {
                    CellValueItemCollection cells = service.GetDescription(locationMap.Value);

                    if (cells == null)
                    {
                        // A null description stops the refresh for this sheet and for every
                        // remaining sheet.
                        return;
                    }

                    // Screen updates are suspended while the grid is redrawn with the new
                    // descriptions.
                    this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                    {
                        IGridPresenter gridPresenter = locationMap.Key.GridPresenter;
                        gridPresenter.Update(cells, false);
                    });
                }
            }
        }

        // This function takes transformed data from the source and moved the objects to target location.
        private void ApplyData(
            Document document,
            Dictionary<CellAddress, ReportPartContent> sourceAddresses,
            IEnumerable<(CellAddress, CellAddress)> result,
            InsertRemoveReportPartContentActionFactory actionFactory,
            Dictionary<IWorksheetClient, List<Location>> criteriaLocations)
        {
            ILocationManager lm = this.workbookClient.LocationManager;

            Dictionary<CellAddress, Location> locations = new Dictionary<CellAddress, Location>();
            Sheet sheet = null;
            foreach (IWorksheetClient wsClient in this.workbookClient.SelectedWorksheetClients)
            {
                sheet = document.GetOrCreateReportingSheet(wsClient, this.documentManager);

                // We must do this because we are jump between DocumentModel and SpreadsheetModel for no good reason
                List<Location> added = new List<Location>();
                criteriaLocations[wsClient] = added;

                // Comparing locations by converting locations to CellAddresses, so that we don't have to equality
                // between CellAddresses and Locations
                locations = lm.GetLocations(
                    from r in result
                    select LocationHelper.GetLocationInfo(this.workbookClient.FullName, sheet.Id, r.Item2),
                    create: true)
                    .ToDictionary(l => l.GetCellAddress(), l => l);

                foreach ((CellAddress sourceAddress, CellAddress desinationAddress) in result)
                {
                    Location location = locations[desinationAddress]; // do this to get the right locations from spreadsheet
                    ReportPartContent source = sourceAddresses[sourceAddress];
                    // Label takes precedence over criteria, and an empty source clears the target.
                    // A part with none of these is skipped.
                    if (source.Label != null)
                    {
                        // Deep clones keep pasted parts independent of the clipboard copy, which
                        // may be pasted again.
                        actionFactory.Insert(sheet, location, source.Label.DeepClone());
                    }
                    else if (source.Criteria != null)
                    {
                        actionFactory.Insert(sheet, location, source.Criteria.DeepClone());
                        // Only criteria cells are collected, because only they need their
                        // descriptions refreshed after the paste.
                        added.Add(location);
                    }
                    else if (source.IsEmpty)
                    {
                        actionFactory.Remove(sheet, location);
                    }
                }
            }

            IEnumerable<ReportGroupInfo> reportGroupInfos = document.HasReportGroups() ? ReportGroupInfo.GetReportGroupInfos(document, locations.Values) : Enumerable.Empty<ReportGroupInfo>();
            // All queued inserts and removals are executed together as one reversible action,
            // along with the group handling.
            ReversibleAction action = new PasteElementWithGroupAction(actionFactory, reportGroupInfos, this.documentManager, document);
            action.Execute();
        }

        /// <summary>
        /// Gets the mapping.
        /// </summary>
        /// <param name="sourceAddresses">The source addresses.</param>
        /// <param name="destinationAddresses">The destination addresses..</param>
        /// <returns>A mapping of source addresses to destination addresses that should be pasted.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="sourceAddresses"/> is null.
        /// or
        /// <paramref name="destinationAddresses"/> is null.
        /// </exception>
        private static IEnumerable<(CellAddress, CellAddress)> GetMapping(IEnumerable<CellAddress> sourceAddresses, IEnumerable<CellAddress> destinationAddresses)
        {
            if (sourceAddresses == null)
            {
                throw new ArgumentNullException(nameof(sourceAddresses));
            }

            if (destinationAddresses == null)
            {
                throw new ArgumentNullException(nameof(destinationAddresses));
            }

            // get sorted address
            List<CellAddress> sourceAddressesList = new List<CellAddress>(GetSortedAddresses(sourceAddresses));
            List<CellAddress> destinationAddressesList = new List<CellAddress>(GetSortedAddresses(destinationAddresses));

            // determine if source addresses contain cell-level data.
            bool sourceContainsCell = LocationsContainCells(sourceAddressesList);
            bool destinationCommandsCell = LocationsContainCells(destinationAddressesList);
            int sourceWidth;
            int sourceHeight;

            // Both source and destination bounds are zeroed unless the destination holds cells.
            // GetNthLocation then takes its width == 0 path for cell anchors.
            if (!destinationCommandsCell)
            {
                sourceWidth = 0;
                sourceHeight = 0;
            }
            else
            {
                (sourceWidth, sourceHeight) = GetShapeBounds(sourceAddressesList);
            }

            int destinationWidth;
            int destinationHeight;

            if (!destinationCommandsCell)
            {
                destinationWidth = 0;
                destinationHeight = 0;
            }
            else
            {
                (destinationWidth, destinationHeight) = GetShapeBounds(destinationAddressesList);
            }

            // Return true if the user are copying a vertical block into a horizontal block, or the other way around
            bool shouldRepeatMapping = ((sourceHeight == 1) && (destinationHeight != 1)) || (sourceWidth == 1 && destinationWidth != 1);

            // determine whether or not output location list should repeat or not.
            bool shouldRepeat = sourceAddressesList.Count == 1 || (sourceContainsCell && destinationCommandsCell && shouldRepeatMapping);

            // With a repeat, or a mismatch between cell and row/column addresses, the destination
            // list is used as it is. Otherwise only as many targets as there are sources are laid
            // out from the first destination, using the source shape.
            List<CellAddress> addressesToApply = shouldRepeat || sourceContainsCell != destinationCommandsCell ? destinationAddressesList : GetLocationsToApply(destinationAddressesList.First(), sourceWidth, sourceHeight, sourceAddressesList.Count);

            if (shouldRepeat)
            {
                return Repeat(sourceAddressesList, addressesToApply, sourceWidth, sourceHeight);
            }
            else
            {
                return CreateDirectMapping(sourceAddressesList, addressesToApply);
            }
        }

        // Should only be called to handle two situations
        // 1. copy a single cell to anywhere
        // 2. copy cell/row/column into row/column, (i.e. the source and target should be same dimension)
        private static IEnumerable<(CellAddress, CellAddress)> Repeat(List<CellAddress> sourceAddresses, List<CellAddress> toAddresses, int sourceWidth, int sourceHeight)
        {
            CellAddress firstAddress = toAddresses.First();
            // A first target with exactly one of row or column at 0 is a whole row or column. That
            // path requires exactly one source address, and Single throws otherwise.
            if ((firstAddress.Row == 0 && firstAddress.Column > 0) || (firstAddress.Column == 0 && firstAddress.Row > 0))
            {
                CellAddress sourceAddress = sourceAddresses.Single();
                for (int i = 0; i < toAddresses.Count; i++)
                {
                    yield return (sourceAddress, toAddresses[i]);
                }
            }
            else if (firstAddress.Row > 0 && firstAddress.Column > 0)
            {
                // This enumeration is lazy, so mapping runs whenever the caller enumerates the
                // result, and Paste enumerates it several times.
                foreach (IEnumerable<(CellAddress, CellAddress)> subResult in toAddresses.Select(a => Update(sourceAddresses, a, sourceWidth, sourceHeight)))
                {
                    foreach ((CellAddress sourceCell, CellAddress toCell) in subResult)
                    {
                        yield return (sourceCell, toCell);
                    }
                }
            }
        }  

        private static IEnumerable<(CellAddress, CellAddress)> Update(List<CellAddress> sourceAddresses, CellAddress toAddress, int sourceWidth, int sourceHeight)
        {
            List<CellAddress> locationToApply = new List<CellAddress>();
            for (int i = 0; i < sourceAddresses.Count; ++i)
            {
                locationToApply.Add(GetNthLocation(toAddress, i, sourceWidth, sourceHeight));
            }

            return CreateDirectMapping(sourceAddresses, locationToApply);
        }

        private static List<CellAddress> GetLocationsToApply(CellAddress address, int width, int height, int copiedDataCount)
        {
            var retVal = new List<CellAddress>();
            for (int i = 0; i < copiedDataCount; ++i)
            {
                retVal.Add(GetNthLocation(address, i, width, height));
            }

            return retVal;
        }

        // 0-based index
        private static CellAddress GetNthLocation(CellAddress address, int n, int width, int height)
        {
            // Row 0 marks a whole column, so the nth copied item goes n columns to the right.
            // Column 0 marks a whole row, so the nth item goes n rows down.
            if (address.Row == 0)
            {
                // Render as Column
                return new CellAddress(address.Row, address.Column + n);
            }

            if (address.Column == 0)
            {
                // Render as Row
                return new CellAddress(address.Row + n, address.Column);
            }

            // width is the row length for Column and it cannot be 0 in this case.
            // height is the column length for Row and it cannot be 0 in this case.
            if ((width == 1 && height == 1) || width == 0)
            {
                return address;
            }

            // Source cells are laid out row by row within the source width. Example: width 3 at
            // (5,2), n = 4 gives row 5 + 1 = 6 and column 2 + 1 = 3.
            int row = (n / width) + address.Row;
            int column = (n % width) + address.Column;
            return new CellAddress(row, column);
        }

        /// <summary>
        /// Maps each source address to the destination address at the same index.
        /// </summary>
        /// <param name="sourceAddresses">The sourceAddresses to maps.</param>
        /// <param name="destinationAddresses">The locations of where the definitions should be pasted.</param>
        private static IEnumerable<(CellAddress, CellAddress)> CreateDirectMapping(List<CellAddress> sourceAddresses, List<CellAddress> destinationAddresses)
        {
            // only produce maps for what we have source addresses for.
            for (int i = 0; i < sourceAddresses.Count; i++)
            {
                yield return (sourceAddresses[i], destinationAddresses[i]);
            }
        }

        /// <summary>
        /// Executes all necessary validation for the paste command.
        /// This is where custom validation should be done including, but not limited to,
        /// checking that location selections are contiguous and the clipboard is not empty.
        /// </summary>
        /// <param name="locations">The locations to paste into.</param>
        /// <param name="info">A CopyDefinitionInfo object that contains copied report instances and the instance description of the report whose elements are being copied.</param>
        /// <returns>The validation result.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            return this.ValidateInternal(locations, info);
        }

        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // rules will return FALSE if validation fails.
            IBusinessRule[] rules = this.RetrieveRules(locations, info);

            // Rules run in order and the first failure is returned, so cheaper or more basic
            // checks belong earlier in the list.
            foreach (IBusinessRule rule in rules)
            {
                RuleResult result = rule.IsValid();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// This function retrieves the set of business rules that this action should
        /// use to validate a copy/paste event. Each rule contains validation code that
        /// should be run as a "gatekeeper" for the event.
        /// </summary>
        /// <param name="locations">The locations to paste into.</param>
        /// <param name="info">A CopyDefinitionInfo object that contains copied report instances and the instance description of the report whose elements are being copied.</param>
        /// <returns>A collection of validation rules.</returns>
        private IBusinessRule[] RetrieveRules(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo info)
        {
            return new IBusinessRule[]
            {
                new LocationSelectionRule(locations),
                new LocationTypeValidationRule(locations),
                new MultipleSheetSelectionRule(this.workbookClient.CountOfSheetsSelected),
                new ContiguousLocationsRule(
                    locations,
                    Strings.PastingOnNoncontiguousSelectionNotAllowed,
                    false,
                    false),
                new ClipboardEmptyRule(this.clipboardClient),
                new CellPasteRule(locations, info)
            };
        }

        private static bool LocationsContainCells(IEnumerable<CellAddress> locations)
        {
            // Row 0 or column 0 marks a whole column or row. Only addresses with both parts
            // positive are single cells.
            return locations.Any(a => a.Row > 0 && a.Column > 0);
        }

        private static (int Width, int Height) GetShapeBounds(IEnumerable<CellAddress> addresses)
        {
            CellAddress first = addresses.First();
            CellAddress last = addresses.Last();

            // Bounds come from the first and last addresses in row-then-column order. This matches
            // the real extent only for rectangular blocks, which the contiguity rule is relied on
            // to ensure. Example: B2 to D3 gives width 3 and height 2.
            return (last.Column - first.Column + 1,  last.Row - first.Row + 1);
        }

        private static IEnumerable<CellAddress> GetSortedAddresses(IEnumerable<CellAddress> cellAddresses)
        {
            return cellAddresses.OrderBy(a => a.Row).ThenBy(a => a.Column);
        }

        /// <summary>
        /// Ensures the copied elements belong to the current data instance, asking the user whether to move them to it if they do not.
        /// </summary>
        /// <param name="info">Indicate The cell copied.</param>
        /// <param name="dataInstance">Indicate the instance the elements belong to.</param>
        /// <returns>A boolean value indicating whether the paste is allow or not.</returns>
        private bool UpdateCopyDefinitionInstances(CopyDefinitionInfo info, DataInstance dataInstance)
        {
            // Only the first element set of the first criteria that has element sets decides
            // whether the instance differs. Other parts are assumed to share that instance.
            ReportPartContent reportDefinition = info.ReportDefinitions?.FirstOrDefault(d => d.Criteria?.HasElementSets == true);

            Identity instanceIdentity = reportDefinition?.Criteria.ElementSets.First().InstanceIdentity;

            // Copied content with no element sets never triggers the prompt.
            if (instanceIdentity != null && !dataInstance.Id.Equals(instanceIdentity))
            {
                if (this.workbookClient.DialogClient.GetYesNoInput(string.Format(CultureInfo.CurrentCulture, Resources.ElementsBelongToDifferentInstance, instanceIdentity.ToString())))
                {
                    foreach (ReportPartContent part in info.ReportDefinitions)
                    {
                        if (part.Criteria?.HasElementSets == true)
                        {
                            foreach (ReportElementSet item in part.Criteria.ElementSets)
                            {
                                // When the user agrees, every element set is moved to the current
                                // instance, not only the one that was checked.
                                item.InstanceIdentity = dataInstance.Id;
                            }
                        }
                    }

                    // The clipboard is rewritten so that later pastes do not prompt again for the
                    // same copy.
                    this.clipboardClient.Clear();
                    this.clipboardClient.SetData(info);
                    return true;
                }

                return false;
            }

            return true;
        }

        private bool CopyOverExistingData(IWorkbookClient workbookClient, Document document, DocumentManager documentManager, IEnumerable<CellAddress> addresses)
        {
            string bookName = workbookClient.FullName;
            // Existing content is checked only on the active sheet, although ApplyData writes to
            // every selected sheet.
            IWorksheetClient wsClient = workbookClient.GetActiveWorksheetClient();
            Guid sheetId = wsClient.GetSheetId();
            IEnumerable<ILocationInfo> destinationLocations = addresses.Select(a =>
            {
                return LocationHelper.GetLocationInfo(bookName, sheetId, a);
            });

            // The overwrite prompts appear only when an existing label or criteria part sits under
            // a destination cell on the active sheet.
            if (ContainsReportDefinitionAtDestination(workbookClient, document, destinationLocations))
            {
                // Hierarchy removal is offered first. A refusal cancels the paste before the
                // overwrite question is asked.
                if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                    wsClient,
                    workbookClient.DialogClient,
                    new ReportHierarchyService(documentManager, workbookClient.LocationManager, this.applicationClient.SettingsProvider),
                    destinationLocations,
                    workbookClient.LocationManager,
                    document))
                {
                    return false;
                }

                if (workbookClient.DialogClient.GetYesNoInput(Strings.ElementsFoundAtDestination))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        private static bool ContainsReportDefinitionAtDestination(IWorkbookClient workbookClient, Document document, IEnumerable<ILocationInfo> locations)
        {
            ILocationManager lm = workbookClient.LocationManager;

            ReportSheetDefinition sheetDef = document.GetReportSheetDefinition(workbookClient.GetActiveWorksheetClient());

            // No reporting sheet, so no ReportPart
            if (sheetDef != null)
            {
                IEnumerable<Location> destLocations = lm.GetLocations(locations);
                foreach (Location destLocation in destLocations)
                {
                    // Destinations that do not resolve to a cell address are skipped.
                    if (destLocation.LocationInfo.GetCellAddress() != CellAddress.Empty)
                    {
                        // GetPart will throw exception if address lands outside report range
                        ReportPart part = sheetDef.GetPart(destLocation);
                        if (part != null)
                        {
                            if (part.HasCriteria || part.IsLabel)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
