/*
 * Decides which dashboard modules, plugins and games the current user sees, depending on whether
 * an activity is open, and keeps visit counts that rank frequently used modules. A fixed table
 * maps module types to a time availability. Each lookup first fills caches lazily: it checks
 * permissions per module and reads or seeds counts in a settings group, then filters the cached
 * values. Modules and plugins share one dictionary under one lock, and games sit in another. The
 * VisitModuleCounter writes counts and calls UpdateItem so cached values follow, while ClearCache
 * makes the checks run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Approvals;
using Ixritec.ApplicationLayer.FactSheet;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Plugins;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public class ApplicationModulesManager
    {
        /// <summary>
        /// Count written to settings for a module or plugin that has no stored count yet.
        /// </summary>
        private const int InitValue = 0;

        private readonly VisitModuleCounter _visitModuleCounter;
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Filled once by InitializeModuleAvailabilities in the constructor and only read
        /// afterwards, so it is used without a lock.
        /// </summary>
        private readonly Dictionary<ModuleType, ModuleTimeAvailability> _moduleAvailabilities;
        private readonly PluginConfiguration _pluginConfiguration;

        /// <summary>
        /// Holds both built-in Module entries, keyed by their ModuleType name, and Plugin entries,
        /// keyed by UniqueIdentifier, so both kinds share one key space.
        /// </summary>
        private readonly Dictionary<string, Module> _moduleData;
        /// <summary>
        /// Game entries keyed by UniqueIdentifier, guarded by _gameModuleDataLock.
        /// </summary>
        private readonly Dictionary<string, GameModule> _gameModuleData;
        private readonly object _moduleDataLock;
        private readonly object _gameModuleDataLock;

        internal ApplicationModulesManager(PluginConfiguration pluginConfiguration)
        {
            _pluginConfiguration = pluginConfiguration;
            // Counts live in this settings group under each module's key; the same instance goes
            // to the counter, so both read and write the same values.
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("VisitModuleCounterSettings");
            // UpdateItem is passed as the callback so every increment also reaches the cached
            // Module.Value.
            _visitModuleCounter = new VisitModuleCounter(_applicationSettings, UpdateItem);

            _moduleData = new Dictionary<string, Module>();
            _gameModuleData = new Dictionary<string, GameModule>();
            _moduleAvailabilities = new Dictionary<ModuleType, ModuleTimeAvailability>();

            _moduleDataLock = new object();
            _gameModuleDataLock = new object();

            // Must run before any lookup, since every query picks module types from this table.
            InitializeModuleAvailabilities();
        }

        public VisitModuleCounter ModuleCounter
        {
            get { return _visitModuleCounter; }
        }

        public IFolder PluginsFolder
        {
            // Without a plugin configuration there is no plugins folder, and null is returned.
            get { return _pluginConfiguration?.PluginsFolder; }
        }

        internal PluginConfiguration PluginConfiguration
        {
            get { return _pluginConfiguration; }
        }

        /// <summary>
        /// Indicates if there are any frequently used modules for availability specified in <paramref name="moduleTimeAvailability" /> parameter.
        /// </summary>
        public async Task<bool> ExistSomeFrequentlyUsedModules(ModuleTimeAvailability moduleTimeAvailability, IModuleFormatter formatter)
        {
            // Runs the full GetModulesAsync fill, so even this yes/no question can trigger
            // permission checks and settings writes.
            return (await this.GetModulesAsync(moduleTimeAvailability, formatter)).Any(x => x.Value > 0);
        }

        public async Task<IEnumerable<Module>> GetFrequentlyUsedModules(ModuleTimeAvailability moduleTimeAvailability, IModuleFormatter formatter)
        {
            // Example: counts A=3, B=5, C=0, D=3 give B, A, D, where C is dropped for a zero count
            // and the A/D tie is ordered by identifier.
            return (await this.GetModulesAsync(moduleTimeAvailability, formatter)).Where(x => x.Value > 0).OrderByDescending(x => x.Value).ThenBy(x => x.UniqueIdentifier);
        }

        public async Task<IEnumerable<GameModule>> GetGameModulesAsync(ModuleTimeAvailability moduleTimeAvailability, IModuleFormatter formatter)
        {
            await this.InitializeGameModulesAsync(moduleTimeAvailability, formatter);
            // This takes the game lock, the same lock InitializeGameModulesAsync uses to fill the
            // game dictionary, so this read and that write exclude each other.
            lock (_gameModuleDataLock)
            {
                return _gameModuleData.Values
                    .Where(x => x.Availability == moduleTimeAvailability || x.Availability == ModuleTimeAvailability.AnyTime)
                    .ToList();
            }
        }

        public async Task<IEnumerable<Module>> GetModulesAsync(ModuleTimeAvailability moduleTimeAvailability, IModuleFormatter formatter)
        {
            // Types are chosen by the table: an OnActivity query fills the OnActivity types plus
            // Statistics, the only AnyTime entry. The cache may still hold modules loaded by
            // earlier queries for other times, so the values are filtered again by their own
            // Availability.
            await this.InitializeAsync(_moduleAvailabilities.Where(x => x.Value == moduleTimeAvailability || x.Value == ModuleTimeAvailability.AnyTime).Select(x => x.Key), formatter);
            lock (_moduleDataLock)
            {
                // ToList copies the values inside the lock, so callers enumerate a snapshot rather
                // than the live dictionary.
                return _moduleData.Values.Where(x => x.Availability == moduleTimeAvailability || x.Availability == ModuleTimeAvailability.AnyTime).ToList();
            }
        }

        public async Task<IEnumerable<Plugin>> GetPluginsAsync(ModuleTimeAvailability moduleTimeAvailability, ModulePlaceAvailability modulePlaceAvailability, IModuleFormatter formatter)
        {
            // Only types with an exact time match are initialized here, with no AnyTime ones.
            // Plugins are loaded by InitializeAsync whatever types are passed.
            await this.InitializeAsync(_moduleAvailabilities.Where(x => x.Value == moduleTimeAvailability).Select(x => x.Key), formatter);
            List<Plugin> plugins = new List<Plugin>();
            lock (_moduleDataLock)
            {
                foreach (var item in _moduleData.Values)
                {
                    // Built-in modules share the dictionary, so only Plugin entries are
                    // considered.
                    if (item is Plugin)
                    {
                        Plugin plugin = (Plugin)item;
                        // A plugin qualifies when any of its availability entries matches the
                        // requested place and the requested time, or AnyTime.
                        if (plugin.AvailabilityArgs.Any(x => x.AvailabilityPlace == modulePlaceAvailability &&
                            (x.AvailabilityTime == moduleTimeAvailability || x.AvailabilityTime == ModuleTimeAvailability.AnyTime)))
                        {
                            plugins.Add(plugin);
                        }
                    }
                }
            }
            return plugins;
        }

        /// <summary>
        /// Empties both caches, each under its own lock, so the next request checks permissions again
        /// and re-reads counts from settings.
        /// </summary>
        internal void ClearCache()
        {
            // This is the only method that holds both locks at once, with the game lock nested
            // inside the module lock.
            lock (_moduleDataLock)
            {
                _moduleData.Clear();
                lock (_gameModuleDataLock)
                {
                    _gameModuleData.Clear();
                }
            }
        }

        /// <summary>
        /// Keys not yet cached are ignored, such as modules the user may not view or games. The
        /// count is still stored in settings and is read on the next fill.
        /// </summary>
        private void UpdateItem(string key, int value)
        {
            lock (_moduleDataLock)
            {
                if (_moduleData.ContainsKey(key))
                {
                    _moduleData[key].Value = value;
                }
            }
        }

        private async Task InitializeGameModulesAsync(ModuleTimeAvailability moduleTimeAvailability, IModuleFormatter formatter)
        {
            // MyGames appears in the table only as OutsideOfActivity, so OnActivity queries skip
            // games entirely. The permission call is made only when the availability matches.
            bool userMayHaveAccessToMyGames = _moduleAvailabilities.Any(x => x.Key == ModuleType.MyGames && (x.Value == moduleTimeAvailability || x.Value == ModuleTimeAvailability.AnyTime));
            if (userMayHaveAccessToMyGames)
                userMayHaveAccessToMyGames &= await this.HasUserPermissionToViewModuleAsync(ModuleType.MyGames);

            if (userMayHaveAccessToMyGames)
            {
                lock (_gameModuleDataLock)
                {
                    this._gameModuleData.Clear();
                }

                // The game dictionary is emptied and rebuilt on every call, unlike the module
                // cache, which keeps existing entries.
                IEnumerable<GameModule> games = GamificationManager.Instance.GamesManager.GetListOfGamesDashboardModulesInternal(formatter);
                foreach (GameModule gameModule in games)
                {
                    lock (_gameModuleDataLock)
                    {
                        // If the games list repeats an identifier, the first entry wins. Every
                        // added game gets the MyGames icon in place of its own.
                        if (!_gameModuleData.ContainsKey(gameModule.UniqueIdentifier))
                        {
                            gameModule.IconPath = formatter.GetIconPath(ModuleType.MyGames);
                            _gameModuleData.Add(gameModule.UniqueIdentifier, gameModule);
                        }
                    }
                }
            }
        }

        private async Task InitializeAsync(IEnumerable<ModuleType> moduleTypes, IModuleFormatter formatter)
        {
            bool userHasPermission;
            foreach (ModuleType dashboardModule in moduleTypes)
            {
                // Plugins come from the plugin configuration below and games from
                // InitializeGameModulesAsync, so those two types are skipped here.
                if (dashboardModule != ModuleType.Plugin && dashboardModule != ModuleType.MyGames)
                {
                    // Permission is awaited before taking the lock, since await is not allowed
                    // inside a lock. It is checked on every call, even for types already cached.
                    userHasPermission = await HasUserPermissionToViewModuleAsync(dashboardModule);
                    lock (_moduleDataLock)
                    {
                        if (!_moduleData.ContainsKey(dashboardModule.ToString()))
                        {
                            string value = _applicationSettings.GetSettingAsString(dashboardModule.ToString());
                            // A missing or blank count is seeded as "0" before the permission
                            // test, so modules the user may not view get a stored count too, and
                            // later increments can parse it.
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                value = InitValue.ToString();
                                _applicationSettings.SetSettingAsString(dashboardModule.ToString(), value);
                            }
                            // Denied modules are not cached, so a later call checks them again and
                            // adds them once permission is granted.
                            if (userHasPermission)
                                _moduleData.Add(dashboardModule.ToString(), new Module(dashboardModule, formatter.GetName(dashboardModule), formatter.GetIconPath(dashboardModule), dashboardModule.ToString(), _moduleAvailabilities[dashboardModule], Convert.ToInt32(value)));
                        }
                    }
                }
            }

            // Plugins are fetched on each call, but only identifiers not yet cached are added. A
            // plugin whose identifier equals a module type name would collide with that module's
            // key, and the first one added wins.
            if (_pluginConfiguration != null)
            {
                IEnumerable<Plugin> plugins = await _pluginConfiguration.GetAllPluginsAsync();
                foreach (Plugin plugin in plugins)
                {
                    lock (_moduleDataLock)
                    {
                        if (!_moduleData.ContainsKey(plugin.UniqueIdentifier))
                        {
                            string value = _applicationSettings.GetSettingAsString(plugin.UniqueIdentifier);
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                value = InitValue.ToString();
                                _applicationSettings.SetSettingAsString(plugin.UniqueIdentifier, value);
                            }
                            // The Plugin object from the configuration is changed in place to
                            // carry its stored count.
                            plugin.Value = Convert.ToInt32(value);
                            _moduleData.Add(plugin.UniqueIdentifier, plugin);
                        }
                    }
                }
            }
        }

        private async Task<bool> HasUserPermissionToViewModuleAsync(ModuleType module)
        {
            // Defaults to true, so any type without a case below (Products, Customers, Tasks and
            // others) is always visible.
            bool result = true;
            switch (module)
            {
                case ModuleType.Approvals:
                    ApprovalsService approvalService = new ApprovalsService();
                    // Approvals visibility comes from a fresh ApprovalsService on each check.
                    result = await approvalService.HasPermissionToApproveCustomers();
                    break;
                case ModuleType.CashBoxes:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewReceivablesPaymentsAsync();
                    break;
                case ModuleType.Stock:
                case ModuleType.StockOfActivity:
                    // Stock needs an assigned warehouse and inventory permission; the permission
                    // is queried only when a warehouse exists.
                    bool hasWarehouse = await ApplicationSessionContext.Instance.CurrentUser.GetWarehouseAsync() != null;
                    if (hasWarehouse)
                        hasWarehouse &= await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewInventoryAsync();
                    result = hasWarehouse;
                    break;
                case ModuleType.BookingSheets:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBookingSheetsAsync();
                    break;
                case ModuleType.Compensations:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCompensationsAsync();
                    break;
                case ModuleType.FactSheet:
                    FactSheetService factSheetService = new FactSheetService();
                    // FactSheet depends on the fact sheet configuration being valid, not on a user
                    // permission.
                    result = await factSheetService.GetIsFactSheetConfigurationValidAsync();
                    break;
                case ModuleType.Locations:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewLocationsAsync();
                    break;
                case ModuleType.Monitorings:
                case ModuleType.ShelfAudits:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync();
                    break;
                case ModuleType.Orders:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewOrdersAsync();
                    break;
                case ModuleType.OutgoingPayments:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPaymentsAsync();
                    break;
                case ModuleType.Planograms:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPlanogramsAsync();
                    break;
                case ModuleType.Receivables:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewReceivablesPaymentsAsync();
                    break;
                case ModuleType.TradeAssets:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPosMaterialsAsync();
                    break;
                case ModuleType.Budgets:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBudgetsAsync();
                    break;
                case ModuleType.Journeys:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewJourneysAsync();
                    break;
                case ModuleType.Targets:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewTargetsAsync();
                    break;
                case ModuleType.Expenses:
                case ModuleType.ExpensesOfActivity:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewExpensesAsync();
                    break;
                case ModuleType.SalesFolder:
                case ModuleType.SalesFolderOfActivity:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewSalesFolderAsync();
                    break;
                case ModuleType.Statistics:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewStatisticsAsync();
                    break;
                case ModuleType.Campaigns:
                case ModuleType.CampaignsOfActivity:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCampaignsAsync();
                    break;
                case ModuleType.Contracts:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewContractsAsync();
                    break;
                case ModuleType.ServiceRequest:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewServiceRequestAsync();
                    break;
                case ModuleType.Commitments:
                    bool hasPermissionToViewBudgets = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBudgetsAsync();
                    // The non-short-circuit & means both calls always run. Commitments show only
                    // with budget permission and at least one budget.
                    result = hasPermissionToViewBudgets & await ApplicationSessionContext.Instance.CurrentUser.HasAnyBudgetsAsync();
                    break;
                case ModuleType.MyGames:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewGamificationAsync();
                    break;
                case ModuleType.Absences:
                    result = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewAbsencesAsync();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Each type may be added once, since Dictionary.Add throws on a duplicate key and that
        /// would fail the constructor. Types missing from the table are never offered as built-in
        /// modules.
        /// </summary>
        private void InitializeModuleAvailabilities()
        {
            //Activity is closed
            _moduleAvailabilities.Add(ModuleType.Products, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Approvals, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.CashBoxes, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Contacts, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Customers, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Expenses, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Forms, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Routes, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.SalesFolder, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Statistics, ModuleTimeAvailability.AnyTime);
            _moduleAvailabilities.Add(ModuleType.Stock, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Targets, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Tasks, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Journeys, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Budgets, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Campaigns, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Messages, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.MyGames, ModuleTimeAvailability.OutsideOfActivity);
            _moduleAvailabilities.Add(ModuleType.Absences, ModuleTimeAvailability.OutsideOfActivity);

            //Activity is open
            _moduleAvailabilities.Add(ModuleType.BookingSheets, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.CampaignsOfActivity ,ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Commitments, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Compensations, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Contracts, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.CustomerInfo, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.ExpensesOfActivity, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.FactSheet, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.FormsOfActivity, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Locations, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Monitorings, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Notices, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Orders, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.OutgoingPayments, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Planograms, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.Receivables, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.SalesFolderOfActivity, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.ServiceRequest, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.StockOfActivity, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.TasksOfActivity, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.TradeAssets, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.ShelfAudits, ModuleTimeAvailability.OnActivity);
            _moduleAvailabilities.Add(ModuleType.MessagesOfActivity, ModuleTimeAvailability.OnActivity);
        }
    }
}
