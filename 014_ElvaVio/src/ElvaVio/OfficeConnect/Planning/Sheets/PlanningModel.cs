/*
 * Keeps a client-side cache of planning elements (instances, versions, levels, accounts, normal
 * sheets and assumption sheets), fetched through the element provider, and raises a matching event
 * after each reload. Each export call passes the current instance's code, or null when no instance
 * is set, so LoadInstances or SetInstance normally comes first. LoadSheetElements either reloads
 * everything for a context or compares it with the previous context and reloads only the parts
 * that depend on what changed. SetInstance clears the cached elements but keeps the instance list,
 * and neither clearing path raises events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExportPlanningSheets;
using ClientAccount = ElvaVio.Planning.Client.Account;
using Version = ElvaVio.Planning.Client.Version;
using Instance = ElvaVio.Common.Instance;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class PlanningModel
    {
        private readonly IConnectionInfoProvider connectionInfoProvider;
        private readonly IPlanningElementProvider planningElementProvider;
        private readonly IPlanningViewProvider planningViewProvider;

        public event EventHandler<PlanningModelEventArgs> LevelsChanged;
        public event EventHandler<PlanningModelEventArgs> VersionsChanged;
        public event EventHandler<PlanningModelEventArgs> AccountsChanged;
        public event EventHandler<PlanningModelEventArgs> SheetsChanged;
        public event EventHandler<PlanningModelEventArgs> AssumptionsChanged;
        public event EventHandler<PlanningModelEventArgs> InstancesChanged;

        /// <summary>
        /// Flat list of the non-View versions found anywhere in VersionsTree; it is rebuilt on each
        /// LoadVersions.
        /// </summary>
        public VersionsCollection Versions { get; } = new VersionsCollection();
        public IEnumerable<Version> VersionsTree { get; private set; }
        /// <summary>
        /// Every level in LevelsTree, at any depth, keyed by Id; a duplicate Id makes
        /// Dictionary.Add throw while the tree is being flattened.
        /// </summary>
        public Dictionary<string, Level> Levels { get; } = new Dictionary<string, Level>();
        public IEnumerable<Level> LevelsTree { get; private set; }
        /// <summary>
        /// Keyed by sheet name, so two sheets with the same name in one result make LoadSheets
        /// throw.
        /// </summary>
        public Dictionary<string, SheetInfo> Sheets { get; } = new Dictionary<string, SheetInfo>();
        public IEnumerable<ClientAccount> Accounts { get; private set; }

        public Dictionary<string, SheetInfo> Assumptions { get; } = new Dictionary<string, SheetInfo>();
        /// <summary>
        /// These key projections are lazy, so they show the dictionary contents at the time they
        /// are enumerated, not when the property was read.
        /// </summary>
        public IEnumerable<string> AssumptionList => Assumptions.Select(a => a.Key);
        public IEnumerable<string> SheetList => Sheets.Select(s => s.Key);

        public Version DefaultVersion { get; private set; }

        public IEnumerable<Instance> Instances { get; private set; }
        public Level RootLevel { get; private set; }
        public Instance CurrentInstance { get; private set; }

        public Instance DefaultInstance { get; private set; }

        public PlanningModel(
            IConnectionInfoProvider connectionInfoProvider,
            IPlanningElementProvider planningElementProvider,
            IPlanningViewProvider planningViewProvider)
        {
            this.connectionInfoProvider = connectionInfoProvider ?? throw new ArgumentNullException(nameof(connectionInfoProvider));
            this.planningElementProvider = planningElementProvider ?? throw new ArgumentNullException(nameof(planningElementProvider));
            this.planningViewProvider = planningViewProvider ?? throw new ArgumentNullException(nameof(planningViewProvider));
        }

        public void Clear()
        {
            ClearInternal(true);
        }

        /// <summary>
        /// With clearInstances false, the instance list and the current and default instances
        /// survive; SetInstance relies on this so the newly chosen instance is not wiped.
        /// </summary>
        private void ClearInternal(bool clearInstances)
        {
            if (clearInstances)
            {
                Instances = null;
                CurrentInstance = null;
                DefaultInstance = null;
            }
            DefaultVersion = null;
            RootLevel = null;
            Versions.Clear();
            Levels.Clear();
            Accounts = null;
            VersionsTree = null;
            LevelsTree = null;
            Assumptions.Clear();
            Sheets.Clear();
        }

        /// <summary>
        /// Full reload: versions first, then accounts or levels for non-Cube sheets, then both
        /// sheet lists; Cube sheets skip levels and accounts entirely.
        /// </summary>
        public void LoadSheetElements(SheetContext sheetContext)
        {
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));
            LoadVersions(sheetContext);
            
            if (sheetContext.SheetType != APSheetType.Cube)
            {
                if (sheetContext.ViewMode == ViewMode.ViewByPlan && sheetContext.SheetId != null)
                    LoadAccounts(sheetContext);
                else
                    LoadLevels(sheetContext);
            }

            LoadSheets(SheetRequestType.Normal, sheetContext);
            LoadSheets(SheetRequestType.Assumption, sheetContext);
        }

        public void LoadSheetElements(SheetContext sheetContext, SheetContext previousSheetContext)
        {
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));
            if (previousSheetContext == null) throw new ArgumentNullException(nameof(previousSheetContext));

            
            // IsEmpty forces every block below to run; an instance switch sets it too.
            var isEmpty = sheetContext.IsEmpty;

            var hasSheetChanged = !Equals(sheetContext.SheetId, previousSheetContext.SheetId);
            var hasLevelChanged = sheetContext.Level != previousSheetContext.Level;
            // Versions are compared by reference, so an equal but separately fetched Version
            // object still counts as a change and triggers reloads.
            var hasVersionChanged = !ReferenceEquals(sheetContext.Version, previousSheetContext.Version);

            var hasLevelsBeenLoaded = false;
            var hasAccountsBeenLoaded = false;

            // Switching instance updates the session timeout and treats the context as empty,
            // because every cached element belongs to the previous instance.
            if (sheetContext.Instance!=null && !sheetContext.Instance.Equals(CurrentInstance))
            {
                CurrentInstance = sheetContext.Instance;
                PlanningSessionData.Instance.SessionTimeout = CurrentInstance.SessionTimeout;
                isEmpty = true;
            }

            // A change of sheet or view mode decides between accounts (plan view with a sheet) and
            // levels; the flags stop the next block from fetching the same data a second time.
            if (isEmpty || hasSheetChanged || previousSheetContext.ViewMode != sheetContext.ViewMode)
            {
                if (sheetContext.ViewMode == ViewMode.ViewByPlan && sheetContext.SheetId != null)
                {
                    LoadAccounts(sheetContext);
                    hasAccountsBeenLoaded = true;
                }
                else
                {
                    LoadLevels(sheetContext);
                    hasLevelsBeenLoaded = true;
                }
            }
           
            // Example: if only the version changed, the first block is skipped, this block loads
            // levels and also accounts when SheetId is set, versions are left alone, and both
            // sheet lists reload.
            if (isEmpty || hasSheetChanged || hasVersionChanged)
            {
                if (!hasLevelsBeenLoaded)
                    LoadLevels(sheetContext);
                if (!hasAccountsBeenLoaded && sheetContext.SheetId != null)
                    LoadAccounts(sheetContext);
            }

            if (isEmpty || hasSheetChanged || hasLevelChanged)
            {
                LoadVersions(sheetContext);
            }

            // A sheet change alone does not reload the sheet lists; only a version or level change
            // (or an empty context) does.
            if (isEmpty || hasVersionChanged || hasLevelChanged)
            {
                LoadSheets(SheetRequestType.Normal, sheetContext);
                LoadSheets(SheetRequestType.Assumption, sheetContext);
            }
        }

        /// <summary>
        /// Fetches the instance tree again and searches it recursively by Id, so an instance
        /// removed on the server is reported as invalid; with no current instance it returns false
        /// without calling the provider.
        /// </summary>
        public bool IsCurrentInstanceValid()
        {
            if (CurrentInstance != null)
            {
                var instances = planningElementProvider.ExportInstances(connectionInfoProvider);
                var t = instances.FirstOrDefaultRecursive(i => i.Id.Equals(CurrentInstance.Id), i => i.Children);
                return t != null;
            }
            return false;
        }
        
        /// <summary>
        /// Returns false when the export yields null or nothing; in that case the previous default
        /// and current instances are kept and no event is raised.
        /// </summary>
        public bool LoadInstances()
        {
            // Depth-first preorder search: a parent is checked before its children, and the first
            // IsDefault instance found wins.
            Instance GetDefaultInstance(IEnumerable<Instance> instances)
            {
                if (instances == null)
                    return null;

                foreach (var instance in instances)
                {
                    if (instance.IsDefault)
                        return instance;
                    var result = GetDefaultInstance(instance.Children);
                    if (result != null)
                        return result;
                }

                return null;
            } 

            Instances = planningElementProvider.ExportInstances(connectionInfoProvider)?.ToList();

            if (Instances.IsNullOrEmpty())
                return false;

            // When no instance is flagged as default, the first top-level instance is used.
            DefaultInstance = GetDefaultInstance(Instances) ?? Instances?.FirstOrDefault();
            CurrentInstance = DefaultInstance;
            
            InstancesChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo));
            
            return true;
        }

        /// <summary>
        /// Versions is cleared before the null check, so a null tree leaves it empty with no event;
        /// DefaultVersion is only set when a default is found, so otherwise it keeps its earlier
        /// value.
        /// </summary>
        public void LoadVersions(SheetContext sheetContext)
        {   
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));  

            VersionsTree = planningElementProvider.ExportVersions(CurrentInstance?.GetInstanceCode(), connectionInfoProvider);
            Versions.Clear();

            if (VersionsTree == null)
                return;

            SetupVersion(VersionsTree);

            VersionsChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo, sheetContext));
        }

        /// <summary>
        /// View versions are left out of Versions, but their children are still walked; when
        /// several versions are flagged as default, the last one visited becomes DefaultVersion.
        /// </summary>
        private void SetupVersion(IEnumerable<Version> versions, Version parentVersion = null)
        {
            foreach (var version in versions)
            {
                if (version.IsDefaultVersion)
                {
                    DefaultVersion = version;
                }

                if (version.VersionType != VersionType.View)
                {
                    // The time range is copied before the recursion, so a child that inherited
                    // from its parent passes the same range down to its own children. The Version
                    // objects in the tree are changed in place.
                    if (parentVersion?.StartVersion != null && version.StartVersion == null)
                        CopyParentVersionTimeInformation(version, parentVersion);

                    Versions.Add(version);
                }
                
                if (!version.Versions.IsNullOrEmpty())
                {
                    SetupVersion(version.Versions, version);
                }
            }
        }

        private static void CopyParentVersionTimeInformation(Version child, Version parent)
        {
            child.StartVersion = parent.StartVersion;
            child.EndVersion = parent.EndVersion;
            child.EndPlan = parent.EndPlan;
            child.StartScroll = parent.StartScroll;
        }

        /// <summary>
        /// Only normal sheets are cleared; assumptions stay. The event carries a fresh empty
        /// SheetContext.
        /// </summary>
        public void ClearSheets()
        {
            Sheets.Clear();
            SheetsChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo, new SheetContext()));
        }

        public void LoadSheets(SheetRequestType sheetRequestType)
        {
            LoadSheets(sheetRequestType, new SheetContext());
        }

        public void LoadSheets(SheetRequestType sheetRequestType, SheetContext sheetContext)
        {
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));

            // The request type chooses both the target dictionary and, further down, the event
            // that is raised.
            var sheets = sheetRequestType == SheetRequestType.Normal ? Sheets : Assumptions;
            sheets.Clear();

            var levelId = 0;
            // A numeric LevelId is sent as its absolute value, for example "-12" becomes "12"; a
            // non-numeric LevelId is passed through unchanged.
            var hasLevelId = sheetContext != null && sheetContext.LevelId.TryParseAsInt(out levelId);

            var result = planningElementProvider.ExportSheets(
                CurrentInstance?.GetInstanceCode(),
                connectionInfoProvider,
                sheetRequestType,
                sheetContext?.Version?.Id.ToString(CultureInfo.InvariantCulture),
                hasLevelId ? Math.Abs(levelId).ToString(CultureInfo.InvariantCulture) : sheetContext?.LevelId);

            if (result == null || !result.Any())
                sheets.Clear();
            else
            {
                // For an actuals version, only sheets that report being available in actuals are
                // kept.
                var isSheetActualVersion = sheetContext.Version?.IsActualsVersion ?? false;
                foreach (var sheet in result.Where(s => !isSheetActualVersion || s.IsAvailableInActuals()))
                {
                    var sheetInfo = new SheetInfo(sheet);
                    sheets.Add(sheet.Name, sheetInfo);

                    // Writes the matching sheet's name back into the caller's context, so event
                    // handlers and the caller see SheetName filled in.
                    if (sheetContext.SheetId == sheet.Id.ParseAsInt())
                        sheetContext.SheetName = sheet.Name;
                }
            }

            // The event fires even when the result was empty, so listeners can show the cleared
            // list.
            var lastChanged = sheetRequestType == SheetRequestType.Normal ? SheetsChanged : AssumptionsChanged;
            lastChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo, sheetContext));
        }

        /// <summary>
        /// RootLevel is the first top-level entry, and LevelsChanged is raised even when the
        /// provider returns no tree.
        /// </summary>
        public void LoadLevels(SheetContext sheetContext)
        {
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));

            Levels.Clear();
            LevelsTree = planningElementProvider.ExportLevels(
                CurrentInstance?.GetInstanceCode(),
                connectionInfoProvider,
                sheetContext.Version?.Id,
                sheetContext.SheetId);

            RootLevel = LevelsTree?.FirstOrDefault();

            if (LevelsTree != null)
            {
                CreateLevelsTree(LevelsTree);
            }
            LevelsChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo, sheetContext));
        }

        /// <summary>
        /// The session timeout follows the new instance; the cached elements are cleared without
        /// raising events, so callers must reload them.
        /// </summary>
        public void SetInstance(Instance instance)
        {
            CurrentInstance = instance ?? throw new ArgumentNullException(nameof(instance));
            PlanningSessionData.Instance.SessionTimeout = instance.SessionTimeout;
            ClearInternal(false);
        }

        /// <summary>
        /// Null entries are skipped at every depth; each level is added before its children, which
        /// are added recursively.
        /// </summary>
        private void CreateLevelsTree(IEnumerable<Level> apLevels)
        {
            foreach (var level in apLevels.Where(l => l != null))
            {
                Levels.Add(level.Id, level);
                AddChildLevels(level);
            }
        }

        private void AddChildLevels(Level childLevel)
        {
            foreach (var level in childLevel.Levels.Where(i => i != null))
            {
                Levels.Add(level.Id, level);
                AddChildLevels(level);
            }				
        }

        /// <summary>
        /// Needs a sheet id, because accounts are requested per sheet; the export result replaces
        /// Accounts as it is, including null.
        /// </summary>
        public void LoadAccounts(SheetContext sheetContext)
        {
            if (sheetContext == null) throw new ArgumentNullException(nameof(sheetContext));

            if (sheetContext.SheetId == null)
                throw new ArgumentException("Invalid sheet id");

            Accounts = planningElementProvider.ExportAccounts(
                CurrentInstance?.GetInstanceCode(),
                connectionInfoProvider,
                sheetContext.SheetId.Value);

            AccountsChanged?.Invoke(this, new PlanningModelEventArgs(planningViewProvider.ActivePlanningViewInfo, sheetContext));
        }

        /// <summary>
        /// Raises no AccountsChanged event.
        /// </summary>
        public void ClearAccounts()
        {
            Accounts = null;
        }
    }
}
