/*
 * Extends IConnectionInfoProvider with per-session state: the current instance, a dictionary of
 * levels, an offline flag, the server URL and the AdaptiveAPI client. It also maps sheets to
 * version, sheet and level ids and wraps actions for execution. AccountSplitController throws if
 * AdaptiveClient is null, and reads Instance to check secured elements.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Planning.Client;
using Instance = ElvaVio.Common.Instance;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface ISessionInformation : IConnectionInfoProvider
    {
        Dictionary<string, Level> levels { get; }
        bool OfflineMode { get; set; }
        string serverURL { get; }
        Instance Instance { get; }
        bool IsDacInstance { get; }
        AdaptiveAPI AdaptiveClient { get; }


        string GetSheetVersionId(ISheet sheet);
        string GetSheetId(ISheet sheet);
        void NotifySheetChanged();
        string GetLevelId(ISheet adaptiveSheet);
        void ExecuteWithoutEvents(Action action);
        void ExecuteWithoutCalculate(Action action);
        void ExecuteAction(Action action);
        void UpgradeRefresh(ISheet sheet, bool merge, IDictionary<string, int> legacyTimeMap);
        TreeItem SelectDimension(string dimensionLabelText, BuildTreeResult treeResult);
        bool DimensionDialogShown { get; }
        int? SelectedDimensionValueId { get; }
    }
}
