/*
 * Starts the application layer on Android in two ways. The first start builds every platform
 * implementation, creates each folder path and hands everything to
 * ApplicationLayerState.StartAsync, together with a delegate that stores the launch token, the
 * offline flag and the database key when the core calls it. A later start after StopAsync reuses
 * what the first start registered: it refreshes the debug flag and token folder in the session
 * context, applies the launch settings itself, reopens the task scheduler and resumes at the
 * core's start step. StartAsync relies on InitialStartAsync having run, because it reuses the
 * upgrade action stored there.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Android.Android;
using Ixritec.ApplicationLayer.Android.Android.Dir;
using Ixritec.ApplicationLayer.Android.Android.Monitorings.Data;
using Ixritec.ApplicationLayer.Android.Android.Sync;
using Ixritec.ApplicationLayer.Android.IO;
using Ixritec.ApplicationLayer.Android.PushNotifications;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.FlexCelPrinting;
using Ixritec.ApplicationLayer.Android.Printing;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Infrastructure.Pricing;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.IO;
using Ixritec.Sync.Client.MonoAndroid;
using UserAccountToken = Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token;

namespace Ixritec.ApplicationLayer.Android
{
    /// <summary>
    /// Starts and stops the application layer on Android: builds the platform implementations
    /// that ApplicationLayerState.StartAsync takes and hands the launch settings (token, database
    /// key) to the core before its token and database checks.
    /// </summary>
    public class AndroidApplicationLayerState
    {
        /// <summary>
        /// Created eagerly with the type, so Instance never returns null and every caller shares
        /// the one stored upgrade action.
        /// </summary>
        private static readonly AndroidApplicationLayerState _instance = new AndroidApplicationLayerState();

        /// <summary>
        /// Kept from InitialStartAsync because StartAsync takes no upgrade action of its own and
        /// passes this one to the core again.
        /// </summary>
        private Action _upgradingDbAction;

        private AndroidApplicationLayerState()
        {
        }

        public static AndroidApplicationLayerState Instance
        {
            get { return _instance; }
        }

        public bool IsStarted
        {
            get { return ApplicationLayerState.IsStarted; }
        }

        /// <summary>
        /// authenticationSettings must not be null, since its token folder path is read before the
        /// core starts. Any other path may be null, and the core then receives a null folder for
        /// it.
        /// </summary>
        public async Task<ApplicationLayerStartResult> InitialStartAsync(string workingFolderPath,
                                                                         string dbMainStoragePath,
                                                                         string dataBaseFolderPath,
                                                                         string tempFolderPath,
                                                                         AndroidAuthenticationSettings authenticationSettings,
                                                                         string globalConfigRootFolderPath,
                                                                         string imagesAndDocumentsFolderPath,
                                                                         string salesFolderFolderPath,
                                                                         string databaseName,
                                                                         IPrintEngine printEngine,
                                                                         IExternalPricing externalPricing,
                                                                         string frontendVersion,
                                                                         IssueReporterAndroidPlatform issueReporterAndroidPlatform,
                                                                         Action upgradingDbAction,
                                                                         ICultureConverter cultureConverter,
                                                                         bool debugMode,
                                                                         string dbKey,
                                                                         IStitchDirManager stitchDirManager)
        {
            // Stored before the core starts, so a later StartAsync can reuse it even if this start
            // fails.
            _upgradingDbAction = upgradingDbAction;

            // The Android application context is handed to the client certificate factory, the
            // only implementation here that is built with a context.
            var context = global::Android.App.Application.Context;
            // Only Tablet maps to AndroidTablet; Phone, and any other value of the enum, starts as
            // AndroidPhone.
            var platformType = issueReporterAndroidPlatform == IssueReporterAndroidPlatform.Tablet
                ? PlatformType.AndroidTablet
                : PlatformType.AndroidPhone;

            // The arguments are positional, so their order must follow the parameter list of
            // ApplicationLayerState.StartAsync. The launch settings are passed as a delegate, so
            // they are applied when the core calls it, not here.
            var result = await ApplicationLayerState.StartAsync(
                new AndroidAudioPlayer(),
                new ApplicationSettingsFactory(),
                GetFolder(workingFolderPath),
                GetFolder(dbMainStoragePath),
                GetFolder(dataBaseFolderPath),
                GetFolder(tempFolderPath),
                GetFolder(authenticationSettings.TokenFolderPath),
                GetFolder(globalConfigRootFolderPath),
                GetFolder(imagesAndDocumentsFolderPath),
                GetFolder(salesFolderFolderPath),
                databaseName,
                new AndroidNetworkConnectivityFactory(),
                new AndroidNetworkClientFactory(),
                new XamarinFileCryptographic(),
                new AndroidGeographicCoordinateProvider(),
                new AndroidBusinessLayerStateAlWrapper(),
                new AndroidSynchronizationEngineFactory(),
                new AndroidDeviceInformation(),
                frontendVersion,
                new ExcelWorkbookFactory(),
                new AndroidBarcodeScanner(),
                // Without an engine from the host, the app prints with its own FlexCel engine.
                printEngine ?? new FlexCelPrintEngine(new FlexcelCanImageResizeUserFunction()),
                externalPricing,
                new AndroidPushNotificationHttpClientFactory(),
                new AndroidDirUploaderFactory(),
                new AndroidPhotoFactory(),
                new SQLiteConnectionFactory(),
                new AndroidAesEncryption(),
                new AndroidClientCertificateFactory(context),
                new AndroidExternalCalendarManager(),
                new Ixritec.BarcodeGenerator.BarcodeGenerator(),
                () => Thread.CurrentThread.ManagedThreadId,
                platformType,
                upgradingDbAction,
                stitchDirManager,
                new SecurityKeysHandler(),
                () => ApplyLaunchSettingsAsync(authenticationSettings, dbKey, debugMode),
                cultureConverter,
                new AndroidImageMetadataProvider(),
                new AndroidAnalyticsProvider(),
                debugMode);

            return result;
        }

        /// <summary>
        /// Starts the core again after StopAsync; the platform implementations registered by
        /// InitialStartAsync are kept.
        /// </summary>
        public async Task<ApplicationLayerStartResult> StartAsync(bool debugMode, string dbKey, AndroidAuthenticationSettings authenticationSettings)
        {
            // Both values are set before ApplyLaunchSettingsAsync runs, because it builds its
            // token storage from the session context's token folder.
            ApplicationSessionContext.Instance.SetDebugMode(debugMode);
            ApplicationSessionContext.Instance.SetTokenFolder(GetFolder(authenticationSettings.TokenFolderPath));

            await ApplyLaunchSettingsAsync(authenticationSettings, dbKey, debugMode);

            // StopAsync turned the scheduler off; the business layer's start is scheduled on it.
            CustomTaskScheduler.AllowScheduleTasks = true;

            // Resumes at the core's start step instead of doing a full start, and reuses the
            // upgrade action stored by InitialStartAsync; that action is null if InitialStartAsync
            // never ran.
            return await ApplicationLayerState.StartAppStepStartAsync(debugMode, _upgradingDbAction);
        }

        /// <summary>
        /// Stops the core only; the stored upgrade action and the singleton stay, so StartAsync can
        /// start again.
        /// </summary>
        public async Task StopAsync()
        {
            await ApplicationLayerState.StopAsync();
        }

        /// <summary>
        /// The launching app owns the token and the database key: the token is stored where the
        /// core reads it and the key becomes the stored database key. A debug start runs on a
        /// fake token, which is not stored.
        /// </summary>
        private static async Task ApplyLaunchSettingsAsync(AndroidAuthenticationSettings authenticationSettings, string dbKey, bool debugMode)
        {
            var sessionContext = ApplicationSessionContext.Instance;

            // In debug mode, or with an empty or whitespace token, nothing is written and any
            // token already in the folder stays as it is.
            if (!debugMode && !string.IsNullOrWhiteSpace(authenticationSettings.TokenData))
            {
                var tokenStorage = new TokenStorage(sessionContext.TokenFolder, sessionContext.FileCryptographic);
                await tokenStorage.SetTokenAsync(UserAccountToken.FromXmlString(authenticationSettings.TokenData), true);
            }

            // Only federated settings carry the offline flag; with any other settings type the
            // session keeps its current value.
            if (authenticationSettings is AndroidFederatedAuthenticationSettings federatedAuthenticationSettings)
            {
                sessionContext.SetIsAuthenticationOfflineMode(federatedAuthenticationSettings.IsAuthenticationOfflineModeEnabled);
            }

            // A null key is stored as an empty string, so the provider always receives a non-null
            // value.
            await sessionContext.DbKeyProvider.SetNewKeyAsync(dbKey ?? string.Empty);
        }

        /// <summary>
        /// Returns null for a null path. Otherwise Directory.CreateDirectory makes the folder and
        /// any missing parents, and does nothing if it already exists, so the returned folder
        /// exists on disk.
        /// </summary>
        private static IFolder GetFolder(string path)
        {
            if (path == null)
            {
                return null;
            }

            Directory.CreateDirectory(path);

            return new AndroidFolder(path);
        }
    }
}
