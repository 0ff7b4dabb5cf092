/*
 * Starts and stops the application layer around one shared session object. InitApplicationLayer
 * fills ApplicationSessionContext with the folders, factories and platform services passed in.
 * StartAppStepStart then reads only from that context: it checks the global config and the token,
 * sets the database key, runs embedded upgrade scripts, starts the business layer and restores the
 * user, trip and activity. It returns an ApplicationLayerStartResult naming the first check that
 * failed. Business-layer start and stop are queued on CustomTaskScheduler, and the two static
 * flags are shared by every entry point, so init must run before the start step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AppSynchronizationContext;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Core.ReportIssues;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Core.SuspendedObjects;
using Ixritec.ApplicationLayer.Core.VisitModules;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Pricing;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.IO;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Plugins;
using Ixritec.BarcodeGenerator;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Database = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer
{
    /// <summary>
    /// Static-only class; its state is the two static flags plus whatever the methods store into
    /// ApplicationSessionContext.Instance.
    /// </summary>
    internal class ApplicationLayerState
    {
        internal const string ImagesAndDocumentsFolderName = "ImagesAndDocuments";
        /// <summary>
        /// Subfolder of the config folder that holds the extended config and the Plugins folder;
        /// StoreExtendedConfigDataAsync creates it when absent, while
        /// StoreApplicationModulesConfigAsync only looks for it.
        /// </summary>
        private const string SharedDataFolderName = "SharedData";
        /// <summary>
        /// File name of the application layer's own database, opened from the database folder next
        /// to the business database and given string.Empty as its key instead of the DbKeyProvider
        /// key.
        /// </summary>
        private const string AlDatabaseName = "AlDatabase.db";
        private const string PluginsFolderName = "Plugins";
        /// <summary>
        /// An embedded resource with this extension is an optional guard query paired by base name
        /// with a .sql upgrade script; see GetUpgradeScript.
        /// </summary>
        private const string CheckUpgradeScriptExtension = ".check";
        private const string UpgradeScriptExtension = ".sql";
        /// <summary>
        /// True only after the most recent start returned Ok; each stop method and any non-Ok start
        /// set it back to false.
        /// </summary>
        private static bool _isStarted;
        /// <summary>
        /// Starts true and is cleared after the first StartAsync or StartForTestAsync finishes,
        /// whatever the result, so the temp folder is emptied only on the first start of the
        /// process; StartAppStepStartAsync alone never clears it.
        /// </summary>
        private static bool _isStartedFirstTime = true;

        /// <summary>
        /// Shorthand for the session singleton that every step below reads from and writes to.
        /// </summary>
        private static ApplicationSessionContext ApplicationSessionContext => 
            ApplicationSessionContext.Instance;

        /// <summary>
        /// Public view of _isStarted; the setter lets code outside this class change the flag
        /// without running start or stop.
        /// </summary>
        internal static bool IsStarted
        {
            get => 
                _isStarted;
            set => 
                _isStarted = value;
        }

        /// <summary>
        /// Four-part version of the assembly containing this class, which is separate from the
        /// frontendVersion string stored during init.
        /// </summary>
        internal static string GetVersion() => 
            typeof(ApplicationLayerState).GetTypeInfo().Assembly.GetName().Version.ToString();

        /// <summary>
        /// Production entry point: initializes the context, runs the caller's optional callback,
        /// then runs the start step with background services allowed on every platform except
        /// Android.
        /// </summary>
        internal static async Task<ApplicationLayerStartResult> StartAsync(IAudioPlayer audioPlayer, IApplicationSettingsFactory settings, IFolder workingFolder, IFolder sharedDataFolder, IFolder databaseFolder, IFolder tempFolder, IFolder tokenFolder, IFolder configFolder, IFolder imagesAndDocumentsFolder, IFolder salesFolderFolder, string databaseName, INetworkConnectivityFactory networkConnectivityFactory, INetworkClientFactory networkClientFactory, IFileCryptographic fileCryptographic, IGeographicCoordinatesProvider geographicCoordinatesProvider, IBusinessLayerStateAlWrapper businessLayerStateAlWrapper, ISynchronizationEngineFactory synchronizationEngineFactory, IDeviceInformation deviceInformation, string frontendVersion, IExcelWorkbookFactory excelWorkbookFactory, IBarcodeScanner barcodeScanner, IPrintEngine printEngine, IExternalPricing externalPricing, IPushNotificationHttpClientFactory pushNotificationHttpClientFactory, IDirUploaderFactory dirUploaderFactory, IPhotoFactory photoFactory, IDbConnectionFactory connectionFactory, IAesEncryption aesEncryption, IClientCertificateFactory clientCertificateFactory, IExternalCalendarManager externalCalendarManager, IBarcodeGenerator barcodeGenerator, Func<int> getCurrentThreadId, PlatformType platformType, Action upgradingDbAction, IStitchDirManager stitchDirManager, ISecurityKeysHandler keyHandler, Func<Task> actionAfterInitApplicationLayer, ICultureConverter cultureConverter, IImageMetadataProvider imageMetadataProvider, IAnalyticsProvider analyticsProvider, bool debugMode)
        {
            // A new hub connection and operation log are created here, null is passed as the
            // SQLite connection so init opens AlDatabase.db itself, and the synchronization
            // context wraps whatever SynchronizationContext is current on the calling thread.
            await InitApplicationLayer(audioPlayer, settings, sharedDataFolder, databaseFolder, workingFolder, tempFolder, tokenFolder, configFolder, imagesAndDocumentsFolder, salesFolderFolder, databaseName, networkConnectivityFactory, networkClientFactory, new HubPushNotificationConnection(), fileCryptographic, geographicCoordinatesProvider, businessLayerStateAlWrapper, synchronizationEngineFactory, deviceInformation, frontendVersion, excelWorkbookFactory, barcodeScanner, printEngine, externalPricing, pushNotificationHttpClientFactory, dirUploaderFactory, photoFactory, connectionFactory, aesEncryption, clientCertificateFactory, externalCalendarManager, getCurrentThreadId, platformType, new OperationLog(), barcodeGenerator, null, new ApplicationSynchronizationContext(SynchronizationContext.Current), stitchDirManager, keyHandler, cultureConverter, imageMetadataProvider, analyticsProvider, debugMode);
            // The callback runs after every service is in the context but before the global
            // config, token and database checks.
            if (actionAfterInitApplicationLayer != null)
            {
                await actionAfterInitApplicationLayer.Invoke();
            }
            var startResult = await StartAppStepStartAsync(debugMode, upgradingDbAction);
            // Cleared even for a failed start, so a retry through this method does not empty the
            // temp folder again.
            _isStartedFirstTime = false;
            // Same value StartAppStepStartAsync already stored; set again after
            // _isStartedFirstTime changes.
            _isStarted = startResult == ApplicationLayerStartResult.Ok;
            return startResult;
        }

        /// <summary>
        /// Test entry point: the caller supplies the hub connection, operation log, SQLite
        /// connection, synchronization context and the business-layer start delegate, and the sales
        /// folder is null.
        /// </summary>
        internal static async Task<ApplicationLayerStartResult> StartForTestAsync(IAudioPlayer audioPlayer, IApplicationSettingsFactory settings, IFolder sharedDataFolder, IFolder databaseFolder, IFolder workingFolder, IFolder tempFolder, IFolder tokenFolder, IFolder configFolder, IFolder imagesAndDocumentsFolder, string databaseName, INetworkConnectivityFactory networkConnectivityFactory, INetworkClientFactory networkClientFactory, IHubConnection hubConnection, IFileCryptographic fileCryptographic, IGeographicCoordinatesProvider geographicCoordinatesProvider, IBusinessLayerStateAlWrapper businessLayerStateAlWrapper, ISynchronizationEngineFactory synchronizationEngineFactory, IDeviceInformation deviceInformation, string frontendVersion, IExcelWorkbookFactory excelWorkbookFactory, IBarcodeScanner barcodeScanner, IPrintEngine printEngine, IExternalPricing externalPricing, IPushNotificationHttpClientFactory pushNotificationHttpClientFactory, IDirUploaderFactory dirUploaderFactory, IPhotoFactory photoFactory, IDbConnectionFactory connectionFactory, IAesEncryption aesEncryption, IClientCertificateFactory clientCertificateFactory, IExternalCalendarManager externalCalendarManager, Func<int> getCurrentThreadId, Func<IFolder, string, string, IBusinessLayerStateAlWrapper, IGeographicCoordinatesProvider, BusinessLayer.Infrastructure.IDispatcher, BusinessLayer.Infrastructure.Printing.IPrintEngine, BusinessLayer.Infrastructure.Pricing.IExternalPricing, Task> startBusinessLayerAsync, PlatformType platformType, IOperationLog operationLog, Action upgradingDbAction, IBarcodeGenerator barcodeGenerator, IDbConnection sqLiteConnection, IApplicationSynchronizationContext applicationSynchronizationContext, IStitchDirManager stitchDirManager, ISecurityKeysHandler keyHandler, ICultureConverter cultureConverter, IImageMetadataProvider imageMetadataProvider, IAnalyticsProvider analyticsProvider, bool debugMode)
        {
            await InitApplicationLayer(audioPlayer, settings, sharedDataFolder, databaseFolder, workingFolder, tempFolder, tokenFolder, configFolder, imagesAndDocumentsFolder, null, databaseName, networkConnectivityFactory, networkClientFactory, hubConnection, fileCryptographic, geographicCoordinatesProvider, businessLayerStateAlWrapper, synchronizationEngineFactory, deviceInformation, frontendVersion, excelWorkbookFactory, barcodeScanner, printEngine, externalPricing, pushNotificationHttpClientFactory, dirUploaderFactory, photoFactory, connectionFactory, aesEncryption, clientCertificateFactory, externalCalendarManager, getCurrentThreadId, platformType, operationLog, barcodeGenerator, sqLiteConnection, applicationSynchronizationContext, stitchDirManager, keyHandler, cultureConverter, imageMetadataProvider, analyticsProvider, debugMode);
            // The last argument is false, so push notifications and the upload of pending issue
            // packages are never started from a test start.
            var startResult = await StartAppStepStart(debugMode, startBusinessLayerAsync, upgradingDbAction, false);
            _isStartedFirstTime = false;
            _isStarted = startResult == ApplicationLayerStartResult.Ok;
            return startResult;
        }

        /// <summary>
        /// Runs only the start step against the context filled by an earlier init, using the
        /// private eight-argument StartBusinessLayerAsync overload as the start delegate.
        /// </summary>
        internal static async Task<ApplicationLayerStartResult> StartAppStepStartAsync(bool debugMode, Action upgradingDbAction)
        {
            // On Android allowConnectToBackgroundServices is false, so the push connection and
            // issue upload are not started from here.
            var startResult = await StartAppStepStart(debugMode, StartBusinessLayerAsync, upgradingDbAction, !ApplicationSessionContext.Instance.IsAndroidPlatform);
            _isStarted = startResult == ApplicationLayerStartResult.Ok;
            return startResult;
        }

        /// <summary>
        /// Detaches the three handlers attached during start and clears the flag; the business
        /// layer, background sync and scheduler are left untouched.
        /// </summary>
        internal static void StopForTest()
        {
            DirRepository.Instance.DirMonitoringSuccessful -= DirServiceHandleOnMonitoringSuccessful;
            DirRepository.Instance.DirMonitoringFailed -= DirServiceHandleOnMonitoringFailed;
            IssueReporterService.Instance.Uploaded -= IssuePackageUploaded;
            _isStarted = false;
        }

        /// <summary>
        /// Stops in a fixed order: push processing off, background sync disposed, DIR presenter
        /// cleared, then the business-layer stop is awaited before the scheduler is restored.
        /// </summary>
        internal static async Task StopAsync()
        {
            await PushNotificationService.Instance.SetAllowProcessPushNotification(false);
            ApplicationSessionContext.Instance.DisposeBackgroundSynchronization();
            ApplicationSessionContext.Instance.SetDirDataPresenter(null);
            await StopBusinessLayerAsync();
            // Called only after the queued stop has completed, since StopBusinessLayerAsync turns
            // scheduling off while queuing it.
            CustomTaskScheduler.Restore();
            _isStarted = false;
        }

        /// <summary>
        /// Starts the business layer with the current key on the custom scheduler and, when the
        /// callback returns true, clears its cache and the suspended objects; unlike the private
        /// overload it calls Start without checking IsStarted.
        /// </summary>
        internal static async Task StartBusinessLayerAsync(Func<bool> clearCacheFunc)
        {
            // The path comes from the database folder and name stored in the context during init.
            string databasePath = Path.Combine(ApplicationSessionContext.DatabaseFolder.Path, ApplicationSessionContext.DatabaseName);
            // The key is awaited before scheduling so the scheduled action itself contains only
            // synchronous calls.
            string key = await ApplicationSessionContext.DbKeyProvider.GetActualKeyAsync();
            var businessLayerState = ApplicationSessionContext.BusinessLayerStateAlWrapper;
            // Start, the callback and both cache clears run together in one scheduled action.
            await CustomTaskScheduler.Schedule(() =>
            {
                businessLayerState.Start(databasePath, key, ApplicationSessionContext.GeographicCoordinatesProvider, ApplicationSessionContext.Dispatcher, ApplicationSessionContext.PrintEngine, ApplicationSessionContext.ExternalPricing, ApplicationSessionContext.CheckSingleThreadAccesToDbFunc);
                // The callback is evaluated on the scheduler's thread after Start has returned, so
                // it can depend on the started business layer.
                if (clearCacheFunc())
                {
                    businessLayerState.ClearCache();
                    ApplicationSessionContext.SuspendedObjectsPresenter.Clear();
                }
            });
        }

        /// <summary>
        /// Queues a stop that also switches scheduling off; Stop is called only when the business
        /// layer reports it is running, so a second call finds nothing to stop.
        /// </summary>
        internal static async Task StopBusinessLayerAsync()
        {
            // When the scheduler no longer accepts tasks, stopping is skipped entirely. The flag
            // below turns scheduling off once this stop is queued.
            if (CustomTaskScheduler.AllowScheduleTasks)
            {
                // The wrapper object is captured here and used inside the action rather than read
                // from the context again.
                var businessLayerState = ApplicationSessionContext.BusinessLayerStateAlWrapper;
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Checked inside the scheduled action, on the same scheduler where the start
                    // methods also run.
                    if (businessLayerState.IsStarted)
                    {
                        businessLayerState.Stop();
                    }
                }, allowSchedulingTasks: false);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns at the first failure: global config, token
        /// (skipped in debug mode), token validity, database file, database version, synchronized
        /// user, token user match. Only when all pass does it set the current user, start
        /// background sync, connect optional services and restore the in-progress activity,
        /// returning Ok. The business layer is started through the delegate, which
        /// StartForTestAsync supplies itself. An UpgradeDbException from the upgrade step is not
        /// caught here and reaches the caller.
        /// </summary>
        private static async Task<ApplicationLayerStartResult> StartAppStepStart(bool debugMode, Func<IFolder, string, string, IBusinessLayerStateAlWrapper, IGeographicCoordinatesProvider, BusinessLayer.Infrastructure.IDispatcher, BusinessLayer.Infrastructure.Printing.IPrintEngine, BusinessLayer.Infrastructure.Pricing.IExternalPricing, Task> startBusinessLayerAsync, Action upgradingDbAction, bool allowConnectToBackgroundServices)
        {
            // The photo repository is initialized before any config check, so its storage folder
            // is in the context even when the start fails later.
            await MonitoringImportPhotoRepository.Instance.InitAsync();
            ApplicationSessionContext.SetMonitoringImportPhotosFolder(MonitoringImportPhotoRepository.Instance.GetPhotoStorageFolder());
            // A null folder leads to GlobalConfigMissing at the very end of the method.
            var globalConfigFolder = await ApplicationSessionContext.ConfigFolder.TryGetFolderAsync("GlobalCfg");

            await ApplicationSessionContext.Instance.Logger.LogInfoAsync(
                    $"GlobalConfig. CofigFolder: {ApplicationSessionContext.ConfigFolder.Path}; GlobalConfigFolder: {globalConfigFolder?.Path ?? string.Empty}");

            if (globalConfigFolder != null)
            {
                var globalConfig = new GlobalConfig(globalConfigFolder);

                await ApplicationSessionContext.Instance.Logger.LogInfoAsync(
                    $"GlobalConfig. CheckIfExists file: GlobalCfg.xml in folder: {globalConfigFolder.Path};");

                // A GlobalCfg folder without GlobalCfg.xml also ends in GlobalConfigMissing,
                // through the else branch below.
                if (await globalConfig.CheckIfExists())
                {
                    await ApplicationSessionContext.Instance.Logger.LogInfoAsync(
                        $"GlobalConfig. ReadAllData from file: GlobalCfg.xml in folder: {globalConfigFolder.Path};");

                    // Must precede the token logic, which reads IsFederatedLoginOn that this call
                    // stores.
                    StoreGlobalConfigData(await globalConfig.ReadAllData());
                    // Token storage is created and put into the context only here, so
                    // AreSynchronizedAndTokenUsersSameAsync and other readers of TokenStorage
                    // depend on a global config having been read.
                    var tokenStorage = new TokenStorage(ApplicationSessionContext.TokenFolder, ApplicationSessionContext.FileCryptographic);
                    ApplicationSessionContext.SetTokenStorage(tokenStorage);
                    var dbKeyProvider = ApplicationSessionContext.DbKeyProvider;

                    bool isEncryptionOn;

                    // Outside Android the DIR monitoring events are wired and encryption is simply
                    // the opposite of debug mode; on Android encryption counts as on only when a
                    // non-blank key is already stored.
                    if (!ApplicationSessionContext.Instance.IsAndroidPlatform)
                    {
                        // Removing each handler before adding it keeps a single subscription when
                        // the start step runs more than once in a process.
                        DirRepository.Instance.DirMonitoringSuccessful -= DirServiceHandleOnMonitoringSuccessful;
                        DirRepository.Instance.DirMonitoringFailed -= DirServiceHandleOnMonitoringFailed;
                        DirRepository.Instance.DirMonitoringSuccessful += DirServiceHandleOnMonitoringSuccessful;
                        DirRepository.Instance.DirMonitoringFailed += DirServiceHandleOnMonitoringFailed;
                        // Runs after the handlers are attached to the repository's events.
                        DirRepository.Instance.MergeNotProcessedIntermediateResults();

                        isEncryptionOn = !debugMode;
                    }
                    else
                    {
                        string key = await dbKeyProvider.GetActualKeyAsync();
                        isEncryptionOn = !string.IsNullOrWhiteSpace(key);
                    }

                    if (_isStartedFirstTime)
                    {
                        // Failures while emptying the temp folder are swallowed inside
                        // ClearTempFolder and never stop the start.
                        await ClearTempFolder(ApplicationSessionContext.TempFolder);
                    }

                    Token token = await tokenStorage.GetTokenAsync();
                    // Null means no last authentication has been recorded; otherwise it says
                    // whether that authentication used federated login.
                    var withFederatedLoginOnLastAuthentication = LastAuthentication.GetIsLastAuthenticationWithFederatedLogin();
                    // First federated login: federated login is now on and nothing is recorded
                    // yet, so any stored token is not trusted.
                    var firstTimeLoginWithFederatedLogin = ApplicationSessionContext.Instance.IsFederatedLoginOn && withFederatedLoginOnLastAuthentication == null;
                    // Example: last authentication recorded false, IsFederatedLoginOn now true, so
                    // this is true, tokenOk is false and the start returns TokenMissing after
                    // signing out.
                    var withFederatedLoginChanged = withFederatedLoginOnLastAuthentication != null && !(withFederatedLoginOnLastAuthentication.Value == ApplicationSessionContext.Instance.IsFederatedLoginOn);
                    // The token is accepted only when it exists and the federated-login setting
                    // matches the recorded last authentication.
                    var tokenOk = !withFederatedLoginChanged && !firstTimeLoginWithFederatedLogin && token != null;

                    // Debug mode bypasses the token entirely; token may then be null, and the
                    // short-circuit on the next condition keeps CheckValidity from being called on
                    // it.
                    if (debugMode || tokenOk)
                    {
                        // An invalid token is still accepted on the first offline start; otherwise
                        // the result is TokenExpired.
                        if (debugMode || token.CheckValidity() || IsFirstOfflineModeStart())
                        {
                            // Looks for the business database file in the database folder; when it
                            // is absent the stored key is reset and DatabaseMissing is returned.
                            if (await IsDatabasePresentAsync(ApplicationSessionContext.DatabaseFolder, ApplicationSessionContext.DatabaseName))
                            {

                                var dbInfo = new DbInfo();
                                var connectionFactory = ApplicationSessionContext.ConnectionFactory;
                                // The connection string is just the full file path of the business
                                // database.
                                var connectionString = Path.Combine(ApplicationSessionContext.DatabaseFolder.Path,
                                    ApplicationSessionContext.DatabaseName);

                                // With encryption on, a database that still opens without a key is
                                // given a new key; with it off, string.Empty is stored as the key
                                // instead of a generated one.
                                if (isEncryptionOn)
                                {
                                    await EncryptDbIfNeededAsync(connectionFactory, connectionString, dbKeyProvider);
                                }
                                else
                                {
                                    await StoreNewKey(dbKeyProvider, true);
                                }

                                // Re-read because either branch above may have replaced the stored
                                // key.
                                var key = await dbKeyProvider.GetActualKeyAsync();

                                // The version check uses the key just read; a failed check returns
                                // InvalidDatabaseVersion before any upgrade or business-layer
                                // start.
                                if (await dbInfo.IsDbVersionValidAsync(connectionFactory, connectionString, key))
                                {
                                    // Runs before the business layer is started; when scripts are
                                    // pending it stops the business layer and works on its own
                                    // connection, then turns scheduling back on.
                                    await UpgradeDbIfNeededAsync(dbInfo, connectionFactory, connectionString, key, upgradingDbAction);
                                    // The first argument is the folder holding the business
                                    // database; the delegate combines it with the database name to
                                    // build the path.
                                    await startBusinessLayerAsync.Invoke(ApplicationSessionContext.DatabaseFolder, ApplicationSessionContext.DatabaseName, key, ApplicationSessionContext.BusinessLayerStateAlWrapper, ApplicationSessionContext.GeographicCoordinatesProvider, ApplicationSessionContext.Dispatcher, ApplicationSessionContext.PrintEngine, ApplicationSessionContext.ExternalPricing);

                                    await ApplicationSessionContext.InitOneCodebaseModulesConfigurationAsync();

                                    var userRepository = new UserRepository();
                                    // Without a synchronized user the result is
                                    // SynchronizedUserMissing; the business layer started above is
                                    // left running in that case.
                                    if (await userRepository.HasAnySynchronizedUser())
                                    {

                                        // In debug mode the comparison of database user and token
                                        // user is skipped.
                                        var applicationOnline = debugMode || await AreSynchronizedAndTokenUsersSameAsync();
                                        if (applicationOnline)
                                        {
#pragma warning disable CA2007 // Zvažte volání funkce ConfigureAwait pro čekání na úlohu
                                            // The current user is the synchronized user read from
                                            // the database, not the user named in the token.
                                            await ApplicationSessionContext.SetCurrentUserAsync(await userRepository.GetSynchronizedUser());
#pragma warning restore CA2007 // Zvažte volání funkce ConfigureAwait pro čekání na úlohu
                                            await ApplicationSessionContext.SetBackgroundSynchronizationAsync();
                                            // The DIR presenter is built for the user set just
                                            // above.
                                            ApplicationSessionContext.SetDirDataPresenter(Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.CurrentUser);
                                            // Both the push connection and the upload of issue
                                            // packages left over from earlier runs depend on the
                                            // caller allowing background services.
                                            if (allowConnectToBackgroundServices)
                                            {
                                                PushNotificationService.Instance.Connect();
                                            }

                                            if (allowConnectToBackgroundServices)
                                            {
                                                IssueReporterService.Instance.UploadNotUploadedPackages();
                                            }
                                            // These steps run only on the success path;
                                            // SetInProgressActivity reads the running trip through
                                            // the business layer started above.
                                            await CalendarDateStorage.Instance.InitAsync();
                                            await GamificationManager.Instance.InitializeAsync();
                                            await SetInProgressActivity();
                                            await ApplicationSessionContext.XamarinFormsInitializationIfNeededAsync();

                                            return ApplicationLayerStartResult.Ok;
                                        }

                                        // Token and database belong to different users, compared
                                        // by UserInternalId.
                                        return ApplicationLayerStartResult.DatabaseAndTokenAreFromDifferentUsers;
                                    }

                                    return ApplicationLayerStartResult.SynchronizedUserMissing;
                                }

                                return ApplicationLayerStartResult.InvalidDatabaseVersion;
                            }
                            // Database missing: the stored key is reset, to a newly generated key
                            // when encryption is on or to string.Empty when it is off.
                            await StoreNewKey(dbKeyProvider, !isEncryptionOn);
                            return ApplicationLayerStartResult.DatabaseMissing;
                        }
                        
                        // Token present but invalid, outside debug mode and not on a first offline
                        // start.
                        return ApplicationLayerStartResult.TokenExpired;
                    }
                    else
                    {
                        // A stored token that was rejected by the federated-login checks triggers
                        // a sign-out; with no token at all nothing is signed out.
                        if (token != null)
                        {
                            var authenticationManager = new AuthenticationManager();
                            await authenticationManager.SignOutAsync();
                        }

                        return ApplicationLayerStartResult.TokenMissing;
                    }
                }
                else
                {
                    // The GlobalCfg folder exists but has no GlobalCfg.xml.
                    return ApplicationLayerStartResult.GlobalConfigMissing;
                }
            }
            // The GlobalCfg folder itself is missing.
            return ApplicationLayerStartResult.GlobalConfigMissing;
        }

        /// <summary>
        /// Stores every service, folder and factory into the session context and loads the storages
        /// that do not need a user. Some order matters: the extended config is read before the
        /// synchronization engine is created because the engine receives its LogLevel, and the
        /// logger is stored before later steps can log. In debug mode the single-thread database
        /// check is installed.
        /// </summary>
        private static async Task InitApplicationLayer(IAudioPlayer audioPlayer, IApplicationSettingsFactory settings, IFolder sharedDataFolder, IFolder databaseFolder, IFolder workingFolder, IFolder tempFolder, IFolder tokenFolder, IFolder configFolder, IFolder imagesAndDocumentsFolder, IFolder salesFolderFolder, string databaseName, INetworkConnectivityFactory networkConnectivityFactory, INetworkClientFactory networkClientFactory, IHubConnection hubConnection, IFileCryptographic fileCryptographic, IGeographicCoordinatesProvider geographicCoordinatesProvider, IBusinessLayerStateAlWrapper businessLayerStateAlWrapper, ISynchronizationEngineFactory synchronizationEngineFactory, IDeviceInformation deviceInformation, string frontendVersion, IExcelWorkbookFactory excelWorkbookFactory, IBarcodeScanner barcodeScanner, IPrintEngine printEngine, IExternalPricing externalPricing, IPushNotificationHttpClientFactory pushNotificationHttpClientFactory, IDirUploaderFactory dirUploaderFactory, IPhotoFactory photoFactory, IDbConnectionFactory connectionFactory, IAesEncryption aesEncryption, IClientCertificateFactory clientCertificateFactory, IExternalCalendarManager externalCalendarManager, Func<int> getCurrentThreadId, PlatformType platformType, IOperationLog operationLog, IBarcodeGenerator barcodeGenerator, IDbConnection sqLiteConnection, IApplicationSynchronizationContext applicationSynchronizationContext, IStitchDirManager stitchDirManager, ISecurityKeysHandler keyHandler, ICultureConverter cultureConverter, IImageMetadataProvider imageMetadataProvider, IAnalyticsProvider analyticsProvider, bool debugMode)
        {
            // Replaces Json.NET's process-wide default settings, so every later JsonConvert call
            // without explicit settings uses MaxDepth 128 and fails on JSON nested deeper than
            // that.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { MaxDepth = 128 };

            ApplicationSessionContext.SetCultureConverter(cultureConverter);
            ApplicationSessionContext.SetDebugMode(debugMode);
            ApplicationSessionContext.SetClientCertificateFactory(clientCertificateFactory);
            ApplicationSessionContext.SetAesEncryption(aesEncryption);
            ApplicationSessionContext.SetClientCertificateFactory(clientCertificateFactory);
            ApplicationSessionContext.SetApplicationSettings(settings);

            // Reads extended config from SharedData, creating that folder when missing; the
            // returned data also goes into the context.
            var extendedConfigData = await StoreExtendedConfigDataAsync(configFolder);
            // Plugin configuration is optional: without SharedData/Plugins the modules manager
            // receives null.
            await StoreApplicationModulesConfigAsync(configFolder);
            // The logger name is a fixed prefix joined by a dash to the platform type's name.
            var logger =  new AppLogger(workingFolder, "IxritecSFA" + "-" + platformType);
            // Initialized with a fresh settings object from the factory before it is stored in the
            // context.
            await logger.Initialize(settings.Create());
            ApplicationSessionContext.SetAppLogger(logger);
            ApplicationSessionContext.SetStitchDirManager(stitchDirManager);
            ApplicationSessionContext.SetBusinessLayerStateAlWrapper(businessLayerStateAlWrapper);
            ApplicationSessionContext.SetGeographicCoordinatesProvider(geographicCoordinatesProvider);
            var dispatcher = new AppDispatcher();
            ApplicationSessionContext.SetDispatcher(dispatcher);
            ApplicationSessionContext.SetWorkingFolder(workingFolder);
            ApplicationSessionContext.SetSharedDataFolder(sharedDataFolder);
            ApplicationSessionContext.SetDatabaseFolder(databaseFolder);
            ApplicationSessionContext.SetSalesFolderFolder(salesFolderFolder);
            ApplicationSessionContext.SetTempFolder(tempFolder);
            ApplicationSessionContext.SetConfigFolder(configFolder);
            ApplicationSessionContext.SetApplicationLanguageManager(new ApplicationLanguageManager(configFolder));
            ApplicationSessionContext.SetTokenFolder(tokenFolder);
            ApplicationSessionContext.SetDatabaseName(databaseName);
            ApplicationSessionContext.SetSynchronizationUiContext(applicationSynchronizationContext);
            ApplicationSessionContext.SetExternalCalendarSettings(settings);
            ApplicationSessionContext.SetExperimentalSettings(settings);
            // The engine receives the temp folder as a path string but the working folder as an
            // IFolder, plus the log level from the extended config.
            ApplicationSessionContext.SetSynchronizationEngine(synchronizationEngineFactory.Create(tempFolder.Path, workingFolder, extendedConfigData.LogLevel));
            ApplicationSessionContext.SetDeviceInformatio(deviceInformation);
            ApplicationSessionContext.SetFrontendVersion(frontendVersion);
            ApplicationSessionContext.SetFileCryptographic(fileCryptographic);
            ApplicationSessionContext.SetExcelWorkbookFactory(excelWorkbookFactory);
            ApplicationSessionContext.SetNetworkConnectivityFactory(networkConnectivityFactory);
            ApplicationSessionContext.SetNetworkClientFactory(networkClientFactory);
            ApplicationSessionContext.SetHubConnection(hubConnection);
            ApplicationSessionContext.SetBarcodeScanner(barcodeScanner);
            ApplicationSessionContext.SetAudioPlayer(audioPlayer);
            ApplicationSessionContext.SetPushNotificationHttpClientFactory(pushNotificationHttpClientFactory);
            // The platform barcode generator, print engine and pricing are wrapped in
            // application-layer adapters; the start steps later hand these wrapped objects from
            // the context to the business layer.
            ApplicationSessionContext.SetBarcodeGenerator(new BarcodeGeneratorWrapper(barcodeGenerator));
            ApplicationSessionContext.SetPrintEngine(new PrintEngine(printEngine));
            ApplicationSessionContext.SetExternalPricing(new ExternalPricing(externalPricing));
            ApplicationSessionContext.SetPhotoFactory(photoFactory);
            ApplicationSessionContext.SetConnectionFactory(connectionFactory);

            ApplicationSessionContext.SetExternalCalendarManager(externalCalendarManager);
            ApplicationSessionContext.SetSupportedPrintTemplateFormats(platformType);
            ApplicationSessionContext.SetPlatformType(platformType);
            ApplicationSessionContext.SetSecurityKeysHandler(keyHandler);
            // Database keys are read and written through this provider, which is built around the
            // key handler stored on the line above.
            ApplicationSessionContext.SetDbKeyProvider(new DbKeyProvider(keyHandler));
            ApplicationSessionContext.SetAzureStorageClientFactory(new AzureStorageClientFactory());
            ApplicationSessionContext.SetAmazonStorageClientFactory(new AmazonStorageClientFactory());
            ApplicationSessionContext.SetConfigurationProvider(new ConfigurationProvider());
            ApplicationSessionContext.SetOperationLogsManager(new OperationLogsManager(operationLog));
            ApplicationSessionContext.SetImageMetadataProvider(imageMetadataProvider);
            ApplicationSessionContext.SetAnalyticsProvider(analyticsProvider);

            // Only in debug mode does the scheduler get the thread-id function and the business
            // layer get a check that database requests run on the scheduler's thread.
            if (debugMode)
            {
                CustomTaskScheduler.GetCurrentThreadIdFunc = getCurrentThreadId;
                ApplicationSessionContext.SetCheckSingleThreadAccesToDbFunc(() => IsDbRequestExecuteViaCustomTaskScheduler(getCurrentThreadId));
            }

            // Test starts pass their own connection; otherwise AlDatabase.db in the database
            // folder is opened through the connection factory.
            if (sqLiteConnection == null)
            {
                var explicitAlDatabasePath = Path.Combine(databaseFolder.Path, AlDatabaseName);
                ApplicationSessionContext.SetAlDatabase(new Database(
                    connectionFactory.Create(explicitAlDatabasePath), string.Empty));
            }
            else
            {
                ApplicationSessionContext.SetAlDatabase(new Database(sqLiteConnection, string.Empty));
            }

            // The name is stored even when a test connection was supplied, so the context always
            // reports AlDatabase.db.
            ApplicationSessionContext.SetAlDatabaseName(AlDatabaseName);
            ApplicationSessionContext.SetSuspendedObjectsPresenter(new SuspendedObjectsPresenter(settings));
            // Issue reporting and recommendations are initialized after the AL database is in the
            // context; the upload event is forwarded to the session context.
            IssueReporterService.Instance.InitAfterAlStart();
            IssueReporterService.Instance.Uploaded += IssuePackageUploaded;
            RecommendationsDownloadManager.Instance.InitAfterAlStart();
            // One uploader is created per init and its scene event is forwarded to the session
            // context.
            var dirUploader = dirUploaderFactory.Create();
            ApplicationSessionContext.SetDirUploader(dirUploader);
            dirUploader.AllSceneForSceneTypeSent += DirUploaderHandlAllSceneForSceneTypeSent;
            // Basket and hidden trip items are loaded during init, before any token or user check.
            await ProductBasket.Instance.InitProductBasketAsync();
            await HiddenTripItemStorage.Instance.InitHiddenTripItemsAsync();
            ApplicationSessionContext.SetImagesAndDocumentsFolder(imagesAndDocumentsFolder);
            ApplicationSessionContext.SetDigitalMerchandizingImagesFolder(await DigitalMerchandizingDataStorage.Instance.GetPhotoStorageFolderAsync());
            // The travel-time cache is cleared on every init, not only on the first start.
            await TravelTimeStorage.ClearCacheAsync();

        }

        /// <summary>
        /// Start delegate used by the start step and GetSynchronizedUserAsync: builds the database
        /// path from the given folder and name and starts the business layer on the scheduler only
        /// when it is not yet running.
        /// </summary>
        private static async Task StartBusinessLayerAsync(IFolder workingFolder, string databaseName, string key, IBusinessLayerStateAlWrapper businessLayerState, IGeographicCoordinatesProvider geographicCoordinatesProvider, BusinessLayer.Infrastructure.IDispatcher dispatcher, BusinessLayer.Infrastructure.Printing.IPrintEngine printEngine, BusinessLayer.Infrastructure.Pricing.IExternalPricing externalPricing)
        {
            string databasePath = Path.Combine(workingFolder.Path, databaseName);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (!businessLayerState.IsStarted)
                {
                    // The thread-check function is read from the context when the scheduled action
                    // runs.
                    businessLayerState.Start(databasePath, key, geographicCoordinatesProvider, dispatcher, printEngine, externalPricing, ApplicationSessionContext.CheckSingleThreadAccesToDbFunc);
                }
            });
        }

        /// <summary>
        /// Restores the running trip and its first in-progress activity into the context, then
        /// binds the basket to that activity or, with none, closes a leftover basket as Finished.
        /// </summary>
        private static async Task SetInProgressActivity()
        {
            CustomerActivity inProgressActivity = null;
            var tripRepository = new TripPresenter();
            var trip = await tripRepository.GetRunningTripAsync();
            // Set even when no trip is running, so a null trip replaces any previous one.
            await ApplicationSessionContext.SetCurrentTripAsync(trip);
            if (trip != null)
            {
                var endTripResult = await tripRepository.CheckEndCurrentTripAsync();
                // The running trip is checked for an activity still in progress. Only the first
                // one found is restored as the current activity; TripValidator leaves the list
                // unset when none is in progress.
                inProgressActivity = endTripResult.InProgressActivities?.FirstOrDefault();
            }
            // Null also clears any current activity.
            await ApplicationSessionContext.SetCurrentActivityAsync(inProgressActivity);
            if (inProgressActivity != null)
            {
                // The basket is reloaded for the activity before its activity context is set.
                await ProductBasket.Instance.InitProductBasket(inProgressActivity);
                await ProductBasket.Instance.SetActivityContextAsync(inProgressActivity);
            }
            else if (ProductBasket.Instance.Items != null)
            {
                // Items exist but no activity is in progress, so the basket's activity context is
                // cleared with status Finished.
                await ProductBasket.Instance.ClearActivityContextAsync(ClearActivityStatus.Finished);
            }
        }

        /// <summary>
        /// True when the named file exists in the given folder; every caller passes the database
        /// folder.
        /// </summary>
        private static async Task<bool> IsDatabasePresentAsync(IFolder sharedDataFolder, string databaseName)
        {
            return await sharedDataFolder.TryGetFileAsync(databaseName) != null;
        }

        /// <summary>
        /// Compares the database's synchronized user with the user in the stored token; the start
        /// step calls it only after HasAnySynchronizedUser succeeded and a non-null token was
        /// accepted.
        /// </summary>
        private static async Task<bool> AreSynchronizedAndTokenUsersSameAsync()
        {
            var userRepository = new UserRepository();
            var synchronizedUser = await userRepository.GetSynchronizedUser();
            var tokenStorage = ApplicationSessionContext.TokenStorage;
            var tokenUser = await tokenStorage.GetTokenAsync();
            return tokenUser.UserInternalId == synchronizedUser.UserInternalId;
        }

        /// <summary>
        /// Reads the synchronized user even when the business layer is down: it starts the layer,
        /// reads, and stops it again only if it was started here. Returns null when the database
        /// file or any synchronized user is missing.
        /// </summary>
        internal static async Task<User> GetSynchronizedUserAsync()
        {
            User synchronizedUser = null;
            if (await IsDatabasePresentAsync(ApplicationSessionContext.DatabaseFolder, ApplicationSessionContext.DatabaseName))
            {
                var businessLayerState = ApplicationSessionContext.Instance.BusinessLayerStateAlWrapper;
                // Captured before anything starts, so the stop below applies only to a start made
                // by this method.
                var businessLayerStateWasStarted = businessLayerState.IsStarted;

                string key = await ApplicationSessionContext.DbKeyProvider.GetActualKeyAsync();

                if (!businessLayerStateWasStarted)
                {
                    await StartBusinessLayerAsync(ApplicationSessionContext.DatabaseFolder, ApplicationSessionContext.DatabaseName, key, ApplicationSessionContext.BusinessLayerStateAlWrapper, ApplicationSessionContext.GeographicCoordinatesProvider, ApplicationSessionContext.Dispatcher, ApplicationSessionContext.PrintEngine, ApplicationSessionContext.ExternalPricing);
                }

                var userRepository = new UserRepository();
                if (await userRepository.HasAnySynchronizedUser())
                {
                    synchronizedUser = await new UserRepository().GetSynchronizedUser();
                }

                if (!businessLayerStateWasStarted)
                {
                    await StopBusinessLayerAsync();
                }
            }

            return synchronizedUser;
        }

        /// <summary>
        /// Best effort: each subfolder and file is deleted on its own and every failure, including
        /// failing to list the folder, is ignored, so one undeletable item leaves the rest to be
        /// removed.
        /// </summary>
        private static async Task ClearTempFolder(IFolder tempFolder)
        {
            try
            {
                var folders = await tempFolder.GetFoldersAsync();

                foreach (var folder in folders)
                {
                    try
                    {
                        await folder.DeleteAsync();
                    }
                    catch
                    {
                    }
                }

                // Files are listed after the subfolders have been deleted.
                var files = await tempFolder.GetFilesAsync();

                foreach (var file in files)
                {
                    try
                    {
                        await file.DeleteAsync();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores server base path, default language and the federated-login switch read from
        /// GlobalCfg.xml.
        /// </summary>
        private static void StoreGlobalConfigData(GlobalConfigData globalConfigData)
        {
            ApplicationSessionContext.SetServerBasePath(globalConfigData.ServerBasePath);
            ApplicationSessionContext.SetDefaultLanguage(globalConfigData.DefaultLanguage);
            ApplicationSessionContext.SetIsFederatedLoginOn(globalConfigData.IsFederatedLoginOn);
        }

        /// <summary>
        /// Re-raises the repository's event on the session context; the start step attaches this
        /// handler and StopForTest detaches it.
        /// </summary>
        private static void DirServiceHandleOnMonitoringSuccessful(object sender, MonitoringDigitalMerchandisingAnaliseFinishEventArgs e)
        {
            ApplicationSessionContext.RaiseOnDirMonitoringSuccessfulEvent(e);
        }

        private static void DirServiceHandleOnMonitoringFailed(object sender, MonitoringDigitalMerchandisingAnaliseFinishEventArgs e)
        {
            ApplicationSessionContext.RaiseOnDirMonitoringFailedEvent(e);
        }

        /// <summary>
        /// Re-raises the uploader's event on the session context; attached once for each uploader
        /// created in init.
        /// </summary>
        private static void DirUploaderHandlAllSceneForSceneTypeSent(object sender, AllSceneForSceneTypeSentEventArgs e)
        {
            ApplicationSessionContext.RaiseOnAllSceneForSceneTypeSent(e);
        }

        /// <summary>
        /// Re-raises the issue reporter's upload event on the session context; attached in init and
        /// detached in StopForTest.
        /// </summary>
        private static void IssuePackageUploaded(object sender, DalleZo.IssueReporter.Core.UploadPackageEventArgs e)
        {
            ApplicationSessionContext.RaiseOnIssuePackageUploadedEvent(e);
        }

        /// <summary>
        /// Builds the modules manager from SharedData/Plugins when both folders exist, otherwise
        /// from a null configuration; nothing is created on disk.
        /// </summary>
        private static async Task StoreApplicationModulesConfigAsync(IFolder configFolder)
        {
            var sharedDataFolder = await configFolder.TryGetFolderAsync(SharedDataFolderName);
            PluginConfiguration pluginConfiguration = null;

            if (sharedDataFolder != null)
            {
                var pluginsFolder = await sharedDataFolder.TryGetFolderAsync(PluginsFolderName);
                if (pluginsFolder != null)
                {
                    pluginConfiguration = new PluginConfiguration(pluginsFolder);
                }
            }

            ApplicationSessionContext.SetApplicationModulesConfiguration(new ApplicationModulesManager(pluginConfiguration));
        }

        /// <summary>
        /// True when no thread-id function was given; otherwise true only when the caller runs on
        /// the scheduler's thread, e.g. scheduler thread 7 and caller thread 3 gives false.
        /// </summary>
        private static bool IsDbRequestExecuteViaCustomTaskScheduler(Func<int> getCurrentThreadId)
        {
            var result = true;
            if (getCurrentThreadId != null)
            {
                result = CustomTaskScheduler.CurrentThreadId ==
                         getCurrentThreadId();
            }

            return result;
        }

        /// <summary>
        /// Creates SharedData when missing, initializes the extended config in it, then stores the
        /// data it reads into the context and returns it.
        /// </summary>
        private static async Task<ExtendedConfigData> StoreExtendedConfigDataAsync(IFolder configFolder)
        {
            var sharedDataFolder = await configFolder.TryGetFolderAsync(SharedDataFolderName);
            if (sharedDataFolder == null)
            {
                sharedDataFolder = await configFolder.CreateFolderAsync(SharedDataFolderName);
            }

            var extendedConfig = new ExtendedConfig(sharedDataFolder);
            await extendedConfig.Initialize();

            var data = await extendedConfig.ReadAllData();
            ApplicationSessionContext.SetExtendedConfigurationData(data);
            return data;
        }

        /// <summary>
        /// Compares the database's upgrade version with the embedded scripts. When any script is
        /// newer it calls the callback, stops the business layer and, in one transaction on its own
        /// connection, drops the business structures, runs the before-upgrade script and each
        /// pending script, then recreates the schema and sync tables. Any failure is rethrown as
        /// UpgradeDbException naming the step.
        /// </summary>
        private static async Task UpgradeDbIfNeededAsync(DbInfo dbInfo, IDbConnectionFactory connectionFactory,
            string connectionString, string key, Action upgradingDbAction)
        {
            var upgradeVersion = await dbInfo.GetUpgradeVersion(connectionFactory, connectionString, key);
            // Candidates are embedded resources with the FEStructureDataChanges- prefix and a .sql
            // or .check ending.
            var upgradeScriptNames = typeof(ApplicationLayerState).GetTypeInfo().Assembly.GetManifestResourceNames()
                .Where(x => (x.EndsWith(UpgradeScriptExtension) || x.EndsWith(CheckUpgradeScriptExtension)) &&
                            x.StartsWith("Ixritec.ApplicationLayer.DB.UpgradeScripts.FEStructureDataChanges-"))
                .ToList();
            // Runs before the try block, so an unparsable script name surfaces as its own
            // exception, not as UpgradeDbException.
            var upgradeScriptsToExecute = GetUpgradeDbScriptsToExecute(upgradeScriptNames, upgradeVersion);
            string fileName = null;
            try
            {
                // With no pending script nothing happens: no callback, no stop and no transaction.
                if (upgradeScriptsToExecute.Any())
                {
                    if (upgradingDbAction != null)
                    {
                        // The callback runs synchronously on the calling thread before the
                        // business layer is stopped.
                        upgradingDbAction();
                    }

                    // Stopping turns scheduling off; the scheduler is restored before the upgrade
                    // opens its own connection.
                    await StopBusinessLayerAsync();
                    CustomTaskScheduler.Restore();

                    var businessLayerState = ApplicationSessionContext.Instance.BusinessLayerStateAlWrapper;
                    var scriptGetter = new ScriptGetter();
                    // Both scripts are loaded before Task.Run, so the transaction body does only
                    // synchronous work.
                    var createSyncTableScript = await scriptGetter.GetCreateSyncTableScriptAsync();
                    var beforeUpgradeScript = scriptGetter.GetBeforeUpgradeScript();

                    // Runs on a thread-pool thread with a dedicated connection opened with the
                    // current key.
                    await Task.Run(() =>
                    {
                        using (var database =
                            new Database(connectionFactory.Create(connectionString), key))
                        {
                            ApplicationSessionContext.Instance.SetBusyTimeout(database);
                            // Every step below runs inside this one ExecuteWithinTransaction call.
                            database.ExecuteWithinTransaction(() =>
                            {
                                // The business structures are dropped first and rebuilt by
                                // CreateDatabase after all upgrade scripts have run.
                                businessLayerState.DropStructures(database);
                                // fileName always names the step in progress and is what
                                // UpgradeDbException reports if that step throws.
                                fileName = "beforeUpgrade.sql";
                                database.ExecuteAsScript(beforeUpgradeScript);

                                foreach (var upgradeScriptToExecute in upgradeScriptsToExecute)
                                {
                                    // The full resource name is recorded for the exception.
                                    fileName = upgradeScriptToExecute.ScriptName;

                                    // if there is check script execute check and execute upgradeScript only if check result is fine
                                    if (string.IsNullOrWhiteSpace(upgradeScriptToExecute.CheckScriptName) || ExecuteUpgradeCheckScript(database, scriptGetter, upgradeScriptToExecute))
                                    {
                                        ExecuteUpgradeScript(database, scriptGetter, upgradeScriptToExecute);
                                    }
                                }

                                // Schema creation and sync tables come last, after every upgrade
                                // script.
                                fileName = "create.sql";
                                businessLayerState.CreateDatabase(database);
                                fileName = "createSyncTables.sql";
                                database.ExecuteAsScript(createSyncTableScript);
                            });
                        }
                    });

                    // Scheduling is switched back on after the upgrade so the start delegate that
                    // follows can queue the business-layer start.
                    CustomTaskScheduler.AllowScheduleTasks = true;
                }
            }
            catch (Exception exception)
            {
                // A placeholder login is written only when no login is stored yet.
                if (string.IsNullOrEmpty(CurrentUserLogin.GetLogin()))
                {
                    CurrentUserLogin.SaveLogin("UpgradeDbError"); //Just to avoid redirect to login screen because it causes db problems.
                }

                // Wraps any failure with the name of the failing step; the start step does not
                // catch it.
                throw new UpgradeDbException(fileName, exception);
            }
        }

        /// <summary>
        /// Loads the named script through the ScriptGetter and runs it on the transaction's
        /// connection.
        /// </summary>
        private static void ExecuteUpgradeScript(Database database, ScriptGetter scriptGetter, DbUpgradeScript upgradeScriptToExecute)
        {
            string upgreadeScript = scriptGetter.GetScript(upgradeScriptToExecute.ScriptName);
            database.ExecuteAsScript(upgreadeScript);
        }

        /// <summary>
        /// The check must return a single scalar equal to 1; null, 0 or any other value skips the
        /// paired upgrade script.
        /// </summary>
        private static bool ExecuteUpgradeCheckScript(Database database, ScriptGetter scriptGetter, DbUpgradeScript upgradeScriptToExecute)
        {
            string upgreadeScript = scriptGetter.GetScript(upgradeScriptToExecute.CheckScriptName);
            return database.ExecuteScalar<int?>(upgreadeScript) == 1;
        }

        /// <summary>
        /// Splits names into .check and .sql sets, keeps each .sql script whose version is newer
        /// than the database's, and sorts the kept ones by version and bug-fix number.
        /// </summary>
        private static List<DbUpgradeScript> GetUpgradeDbScriptsToExecute(
            IEnumerable<string> upgradeScriptNames, DbUpgradeVersion currentUpgradeVersion)
        {
            var upgradeScriptsToExecute = new List<DbUpgradeScript>();

            // The order of the upgrade scripts is important. The order is determined by name. 
            // This must be taken into account, because all script names will be passed to this method in any order, 
            // No matter if the order would not be important, a filter would have to be applied when selecting script names a script which are older than the current database version.

            List<string> checkUpgradeScriptNames =
                upgradeScriptNames.Where(x => Path.GetExtension(x).Equals(CheckUpgradeScriptExtension)).ToList();

            // Only .sql names become upgrade steps; .check names are used just for pairing.
            var queryUpgradeScriptNames = upgradeScriptNames.Where(x => Path.GetExtension(x).Equals(UpgradeScriptExtension)).ToList();
            foreach (var scriptName in queryUpgradeScriptNames)
            {
                DbUpgradeScript upgreadeScript = GetUpgradeScript(currentUpgradeVersion, scriptName, checkUpgradeScriptNames);

                if (upgreadeScript != null)
                {
                    upgradeScriptsToExecute.Add(upgreadeScript);
                }
            }

            // Numeric ordering: version 9 runs before 10, and 10_2 runs after 10 (bug fix 0) and
            // before 11.
            return upgradeScriptsToExecute.OrderBy(x => x.Version).ThenBy(y => y.BugFixVersion).ToList();
        }

        /// <summary>
        /// Parses the version from the resource name and returns a script entry only when that
        /// version was not applied yet, otherwise null.
        /// </summary>
        private static DbUpgradeScript GetUpgradeScript(DbUpgradeVersion currentUpgradeVersion, string upgradeScript, List<string> checkUpgradeScriptNames)
        {
            DbUpgradeScript upgreadeScript = null;
            // Strips only the last extension, e.g. a resource ending in
            // FEStructureDataChanges-12_3.sql gives a name ending in FEStructureDataChanges-12_3.
            string upgradeScriptFileName =  Path.GetFileNameWithoutExtension(upgradeScript);
            // zpracuje verzi tzn. part názvu za poslední "-" a před ".sql"
            var partsOfScriptFileName = upgradeScriptFileName.Split('-').Last().Split('_');
            // Continuing the example: the part after the last dash is 12_3, giving version 12 and
            // bug fix 3; without an underscore the bug fix is 0, and a non-numeric part makes
            // int.Parse throw.
            int scriptVersion = int.Parse(partsOfScriptFileName[0]);
            int bugFixVersion = partsOfScriptFileName.Length > 1 ? int.Parse(partsOfScriptFileName[1]) : 0;

            // The check script is matched by identical base name, so
            // FEStructureDataChanges-12_3.check pairs with FEStructureDataChanges-12_3.sql; none
            // found leaves CheckScriptName null.
            string checkUpgradeScript = checkUpgradeScriptNames.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x).Equals(upgradeScriptFileName));

            if (UpgradeWasNotExecuted(currentUpgradeVersion, scriptVersion, bugFixVersion))
            {
                upgreadeScript = new DbUpgradeScript()
                {
                    Version = scriptVersion,
                    BugFixVersion = bugFixVersion,
                    ScriptName = upgradeScript,
                    CheckScriptName = checkUpgradeScript
                };
            }

            return upgreadeScript;
        }

        /// <summary>
        /// Example with the database at version 12 bug fix 1: script 13 runs, 12_2 runs, while
        /// 12_1, 12 and 11_5 are skipped.
        /// </summary>
        private static bool UpgradeWasNotExecuted(DbUpgradeVersion currentUpgradeVersion, int upgradeScriptVersion, int bugFixVersion)
        {
            return UpgradeScriptWasNotExecuted(currentUpgradeVersion, upgradeScriptVersion) ||
                   BugFixScriptWasNotExecuted(currentUpgradeVersion, upgradeScriptVersion, bugFixVersion);
        }

        /// <summary>
        /// A higher main version is pending whatever its bug-fix number.
        /// </summary>
        private static bool UpgradeScriptWasNotExecuted(DbUpgradeVersion currentUpgradeVersion, int upgradeScriptVersion)
        {
            return upgradeScriptVersion > currentUpgradeVersion.Version;
        }

        /// <summary>
        /// A bug-fix script is pending only for the current main version and a higher bug-fix
        /// number; bug fix 0 never counts here.
        /// </summary>
        private static bool BugFixScriptWasNotExecuted(DbUpgradeVersion currentUpgradeVersion, int upgradeScriptVersion, int bugFixVersion)
        {
            return bugFixVersion > 0 && upgradeScriptVersion == currentUpgradeVersion.Version &&
                   bugFixVersion > currentUpgradeVersion.BugFixVersion;
        }

        /// <summary>
        /// Delegates to the session context; used to accept an invalid token on the first offline
        /// start.
        /// </summary>
        private static bool IsFirstOfflineModeStart()
        {
            return ApplicationSessionContext.Instance.IsFirstOfflineStart();
        }

        /// <summary>
        /// If the database still opens without a key, generates a key, stores it and rekeys the
        /// file; a false save result or any exception is only logged and the start continues.
        /// </summary>
        private static async Task EncryptDbIfNeededAsync(IDbConnectionFactory connectionFactory, string connectionString, DbKeyProvider dbKeyProvider)
        {
            if (!await GetDbIsEncryptedAsync(connectionFactory, connectionString))
            {
                var key = dbKeyProvider.GenerateNewKey();

                try
                {
                    // The key is stored before the file is rekeyed; a false result leaves the file
                    // as it is.
                    var keySuccesfullySavedOrDisabled = await dbKeyProvider.SetNewKeyAsync(key);

                    if (keySuccesfullySavedOrDisabled)
                    {
                        await Task.Run(() =>
                        {
                            using (var connection = connectionFactory.Create(connectionString))
                            {
                                // Opened without a key and then rekeyed with the newly stored one.
                                connection.Open();
                                connection.Rekey(key);
                            }
                        });
                    }
                    else
                    {
                        await ApplicationSessionContext.Instance.Logger.LogInfoAsync("EncryptDbIfNeededAsync Key was not set, continue with unencrypted database.");
                    }
                }
                catch (Exception exception)
                {
                    await ApplicationSessionContext.Instance.Logger.LogInfoAsync($"EncryptDbIfNeededAsync error: {exception}");
                }
            }
        }

        /// <summary>
        /// Treats any failure opening the database or querying User_tab as encrypted, so a missing
        /// table or a locked file also counts as encrypted.
        /// </summary>
        private static async Task<bool> GetDbIsEncryptedAsync(IDbConnectionFactory connectionFactory, string connectionString)
        {
            var isEncrypted = false;
            try
            {
                await Task.Run(() =>
                {
                    using (var connection = connectionFactory.Create(connectionString))
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = "select 1 from User_tab";
                            command.ExecuteQuery();
                        }
                    }
                });
            }
            catch (Exception)
            {
                isEncrypted = true;
            }

            return isEncrypted;
        }

        /// <summary>
        /// clearKey true stores string.Empty, false stores a freshly generated key; a false save
        /// result or an exception is only logged, never thrown.
        /// </summary>
        private static async Task StoreNewKey(DbKeyProvider dbKeyProvider, bool clearKey)
        {
            var key = clearKey ? string.Empty : dbKeyProvider.GenerateNewKey();
            try
            {
                var keySuccesfullySavedOrDisabled = await dbKeyProvider.SetNewKeyAsync(key);
                if (!keySuccesfullySavedOrDisabled)
                {
                    await ApplicationSessionContext.Instance.Logger.LogInfoAsync("StoreNewKey Key was not set");
                }
            }
            catch (Exception exception)
            {
                await ApplicationSessionContext.Instance.Logger.LogInfoAsync($"StoreNewKey error: {exception}");
            }
        }
    }
}
