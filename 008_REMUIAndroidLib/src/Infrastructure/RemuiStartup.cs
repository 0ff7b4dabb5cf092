/*
 * Starts, restarts and stops the application backend from values passed as Intent extras. It keeps
 * static state shared by every caller: whether the first full initialization has run, the current
 * database key, whether the token is fake, and a hash of the context that last started it. On the
 * first start it registers a global exception logger, creates the storage folders, runs the
 * layer's InitialStartAsync and initializes AppInitializer. Later starts only call the layer's
 * StartAsync, and a running backend is restarted when the access key changes. All public entry
 * points route their work through RemuiStartupDispatcher.
 */
using Android.Content;
using REMUI.Android.Lib.Infrastructure.Data;
using REMUI.Android.Lib.Navigation;
using REMUI.Common.DI;
using REMUI.Common.Infrastructure;
using REMUI.Common.Navigation;
using REMUI.Xamarin.Common.Infrastructure;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Android;
using Ixritec.ApplicationLayer.Android.Android;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Infrastructure.Pricing;
using DalleZo.Core.Implementations.Logging;
using static REMUI.Android.Lib.Infrastructure.Data.IntentParameterNames;

namespace REMUI.Android.Lib.Infrastructure;

public static class RemuiStartup
{
    /// <summary>
    /// Name of the app's folder under external files and under LocalApplicationData.
    /// </summary>
    internal const string OCBFolderName = "OCB";
    private const string SourceFilesFolderName = "SourceFiles";
    private const string DefaultCultureName = "en";

    //Token parameters
    private const string WorkingFolderName = "working";
    private const string TempFolderName = "temp";
    private const string TokenFolderName = "token";

    /// <summary>
    /// Each flag has its own lock, so reading the init flag never waits on a key update.
    /// </summary>
    private static readonly object _backendInitializationLock = new object();
    private static readonly object _dbKeyLock = new object();
    private static bool _wasBackendInitialized;
    private static bool WasBackendInitialized
    {
        get
        {
            lock (_backendInitializationLock)
            {
                return _wasBackendInitialized;
            }
        }
        set
        {
            lock (_backendInitializationLock)
            {
                _wasBackendInitialized = value;
            }
        }
    }

    private static string _dbKey;
    private static bool _isFakeToken;

    /// <summary>
    /// Debug mode simply follows the fake-token flag, so _isFakeToken must be set before any start
    /// call that passes DebugMode.
    /// </summary>
    private static bool DebugMode => _isFakeToken;

    private static string DbKey
    {
        get
        {
            lock (_dbKeyLock)
            {
                return _dbKey;
            }
        }
        set
        {
            lock (_dbKeyLock)
            {
                // A null key is stored as an empty string. This way a missing AccessKey extra,
                // read later as "", compares equal and does not trigger a restart.
                _dbKey = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Performs a full start and then stops the core at once. Afterwards the one-time
    /// initialization is done, and a later StartAsync takes the lighter StartCoreAsync path.
    /// </summary>
    public static async Task InitAsync(Intent intent, Context context)
    {
        await RemuiStartupDispatcher.Instance.ExecuteAsync(async c =>
        {
            await StartBackendAsync(intent, context);
            await StopCoreAsync();
        });
    }

    public static async Task StartAsync(Intent intent, Context context)
    {
        await RemuiStartupDispatcher.Instance.ExecuteAsync(async c =>
        {
            // Stores the starting context's hash, so StopAsync can ignore stop requests from other
            // contexts.
            _lastContextHashCodeStarted = context?.GetHashCode();
            await StartBackendAsync(intent, context);
        });
    }

    public static async Task StopAsync(Context context = null)
    {
        await RemuiStartupDispatcher.Instance.ExecuteAsync(async c =>
        {
            // A stop is skipped only when both a start hash and a context are known and they
            // differ. For example, if activity A started the backend, StopAsync(B) does nothing,
            // while StopAsync() with no context always stops.
            if (_lastContextHashCodeStarted != null && context != null && _lastContextHashCodeStarted != context.GetHashCode())
            {
                return;
            }

            await StopCoreAsync();
        });
    }

    /// <summary>
    /// The first call awaits the start, because the steps below need a ready backend. Later calls
    /// start without waiting, so native navigation and communication are set up while the restart
    /// runs.
    /// </summary>
    internal static async Task StartWaitIfNeededAsync(Intent intent, WebViewActivity webViewActivity)
    {
        if (!WasBackendInitialized)
        {
            await StartAsync(intent, webViewActivity);
        }
        else
        {
            _ = StartAsync(intent, webViewActivity);
        }

        InitNativeNavigation(intent, webViewActivity);
        await InitNativeCommunication(intent, webViewActivity);
    }

    /// <summary>
    /// Each start first stops a running core, so that fresh environment values from the intent take
    /// effect.
    /// </summary>
    private static async Task StartBackendAsync(Intent intent, Context context)
    {
        //For the development purposes only!
        Container.Instance.TryRegisterSingleton<IPlatformInitializer>(() => new AndroidInitializer());

        if (AndroidApplicationLayerState.Instance.IsStarted) //Environment config refresh
        {
            await StopCoreAsync();
        }

        await InitBackendIfNeededAsync(intent, context);
        await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("REMUI : FECore started");
    }

    private static int? _lastContextHashCodeStarted;

    private static async Task StopCoreAsync()
    {
        if (AndroidApplicationLayerState.Instance.IsStarted)
        {
            await AndroidApplicationLayerState.Instance.StopAsync();
        }

        await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("REMUI : FECore stopped");
    }

    /// <summary>
    /// Three branches. If the core is not started and the backend was initialized before, the key
    /// is set and the core is started. If the core is not started and this is the first run, the
    /// full initialization runs. If the core is running under a different key, it is stopped, the
    /// key is updated and it is started again.
    /// </summary>
    private static async Task InitBackendIfNeededAsync(Intent intent, Context context)
    {
        // Init db key always before to init or start the backend
        var dbKey = intent.GetStringExtra(AccessKey) ?? string.Empty;

        if (!AndroidApplicationLayerState.Instance.IsStarted)
        {
            if (WasBackendInitialized)
            {
                DbKey = dbKey;

                await StartCoreAsync(intent, context);
            }
            else
            {
                // The exception handler is registered only on the first full initialization, which
                // is tied to WasBackendInitialized.
                InitGlobalExceptionHandler();
                await InitBackendAsync(intent, context);
                // Set only after initialization succeeds. A throw leaves the flag false, so the
                // next start tries full initialization again.
                WasBackendInitialized = true;
            }
        }
        else if (dbKey != DbKey)
        {
            // A key change needs a full stop because the key is handed to the layer only when it
            // starts.
            await StopCoreAsync();

            DbKey = dbKey;

            await StartCoreAsync(intent, context);
        }
    }

    /// <summary>
    /// Restarts the already initialized layer using the token and authentication settings from the
    /// intent. Exceptions are logged and rethrown. A result other than Ok is logged and turned into
    /// InvalidOperationException.
    /// </summary>
    private static async Task StartCoreAsync(Intent intent, Context context)
    {
        ApplicationLayerStartResult startResult;
        try
        {
            var tokenData = GetTokenData(intent);
            var appStoragePath = GetAppStorageRootPath(context);
            var isAuthenticationOfflineModeEnabled = GetAuthenticatiIsAuthenticationOfflineModeEnabled(intent);
            var selectedAuthenticationType = GetAuthenticationType(intent);

            var tokenFolderPath = GetTokenFolderPath(appStoragePath);

            // Logon uses plain settings, and every other authentication type uses federated
            // settings that carry the offline-mode flag.
            var settings = selectedAuthenticationType == AndroidAuthenticationType.Logon
               ? new AndroidAuthenticationSettings(tokenFolderPath, tokenData)
               : new AndroidFederatedAuthenticationSettings(tokenFolderPath, tokenData, isAuthenticationOfflineModeEnabled);

            _isFakeToken = GetTokenIsFake(tokenData);

            // The initializer cache is cleared before the start, so data from the previous session
            // is not reused.
            AppInitializer.Instance.ClearCache();

            startResult = await AndroidApplicationLayerState
                .Instance
                .StartAsync(DebugMode,
                            DbKey,
                            settings);
        }
        catch (Exception exception)
        {
            await ApplicationSessionContext.Instance.Logger.LogErrorAsync($"StartCoreAsync failed: {exception}");

            throw;
        }

        if (startResult != ApplicationLayerStartResult.Ok)
        {
            await ApplicationSessionContext.Instance.Logger.LogErrorAsync($"CORE starting failed: {startResult}");

            throw new InvalidOperationException($"CORE starting failed: {startResult}");
        }
    }

    /// <summary>
    /// One-time initialization. It reads every configuration extra, starts the layer for the first
    /// time, and then initializes AppInitializer with folder paths taken from the session context,
    /// which exist only after the layer start succeeds.
    /// </summary>
    private static async Task InitBackendAsync(Intent intent, Context context)
    {
        var globalConfigRootFolderPath = intent.GetStringExtra(GlobalConfigRootFolderPath);
        var tokenData = GetTokenData(intent);
        var dbKey = intent.GetStringExtra(AccessKey);
        var authenticationType = GetAuthenticationType(intent);
        var databasePath = intent.GetStringExtra(DatabasePath);
        var imagesAndDocumentsFolderPath = intent.GetStringExtra(ImagesAndDocumentsFolderPath);
        var salesFolderFolderPath = intent.GetStringExtra(SalesFolderFolderPath);
        var appStorageRootPath = GetAppStorageRootPath(context);
        // This private app-data path is separate from appStorageRootPath, which lies under
        // external files.
        var appPrivateStoragePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), OCBFolderName);
        // Enum.Parse throws when the DeviceType extra is missing or is not a member name, so this
        // extra is required.
        var issueReporterAndroidPlatform = Enum.Parse<IssueReporterAndroidPlatform>(intent.GetStringExtra(DeviceType));
        var isAuthenticationOfflineModeEnabled = GetAuthenticatiIsAuthenticationOfflineModeEnabled(intent);
        var culture = intent.GetStringExtra(Culture);

        ICultureConverter cultureConverter = new AndroidCultureConverter();

        // The same converter instance is registered in the container and used below for the
        // culture, so both share one object.
        Container.Instance.TryRegisterSingleton(() => cultureConverter);

        var result = await StartApplicationLayerAsync(authenticationType,
                                                databasePath,
                                                appStorageRootPath,
                                                globalConfigRootFolderPath,
                                                imagesAndDocumentsFolderPath,
                                                salesFolderFolderPath,
                                                tokenData,
                                                dbKey,
                                                isAuthenticationOfflineModeEnabled,
                                                issueReporterAndroidPlatform,
                                                cultureConverter);
        // Fails before AppInitializer runs, because the session context folders read below would
        // not be set up.
        if (result != ApplicationLayerStartResult.Ok)
        {
            throw new InvalidOperationException("CORE initialization failed: " + result.ToString());
        }

        Container.Instance.TryRegisterSingleton<IPlatformInitializer>(() => new AndroidInitializer());

        // If the converter returns null for the culture extra, "en" is used.
        await AppInitializer.Instance.InitAsync(new InitOptions
        {
            ImagesAndDocumentsPath = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder.Path,
            DigitalMerchandizingImagesPath = ApplicationSessionContext.Instance.DigitalMerchandizingImagesFolder.Path,
            MonitoringImportPhotosPath = ApplicationSessionContext.Instance.MonitoringImportPhotosFolder.Path,
            SourceFilesPath = Path.Combine(appStorageRootPath, SourceFilesFolderName),
            AppStoragePath = appPrivateStoragePath,
            Culture = new CultureInfo(cultureConverter.Convert(culture) ?? DefaultCultureName),
        });

    }

    /// <summary>
    /// Removing before adding keeps exactly one subscription even if this runs more than once.
    /// </summary>
    private static void InitGlobalExceptionHandler()
    {
        AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledExceptions;
        AppDomain.CurrentDomain.UnhandledException += HandleUnhandledExceptions;
    }

    /// <summary>
    /// Logs only when a logger is available. A missing exception object is written as "---N/A---".
    /// </summary>
    private static async void HandleUnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
    {
        if (ApplicationSessionContext.Instance.IsAvailableLogger)
        {
            await ApplicationSessionContext.Instance.Logger.LogErrorAsync(e.ExceptionObject != null ? e.ExceptionObject.ToString() : "---N/A---").ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Acts only if the resolved navigation is the Android implementation and the intent carries a
    /// PackageName extra. Otherwise nothing happens.
    /// </summary>
    private static void InitNativeNavigation(Intent intent, WebViewActivity webViewActivity)
    {
        if (Container.Instance.Resolve<INativeNavigation>() is AndroidNativeNavigation nativeNavigation && intent.GetStringExtra(PackageName) is string packageName)
        {
            nativeNavigation.InitNativeNavigation(webViewActivity, packageName);
        }
    }

    private static async Task InitNativeCommunication(Intent intent, Context context)
    {
        // TryResolve is used here, so a missing registration simply skips native communication.
        if (Container.Instance.TryResolve<INativeCommunication>() is AndroidNativeCommunication nativeCommunication && intent.GetStringExtra(PackageName) is string packageName)
        {
            nativeCommunication.InitNativeCommunication(context, packageName);
        }
    }

    /// <summary>
    /// Needs external storage to be available. GetExternalFilesDir returns null otherwise, and
    /// reading AbsolutePath then throws.
    /// </summary>
    private static string GetAppStorageRootPath(Context context)
    {
        return Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, OCBFolderName);
    }
    /// <summary>
    /// Throws when the AuthenticationType extra is absent or does not name an
    /// AndroidAuthenticationType member.
    /// </summary>
    private static AndroidAuthenticationType GetAuthenticationType(Intent intent)
    {
        return Enum.Parse<AndroidAuthenticationType>(intent.GetStringExtra(AuthenticationType));
    }

    private static string GetTokenData(Intent intent)
    {
        return intent.GetStringExtra(TokenData);
    }

    private static bool GetAuthenticatiIsAuthenticationOfflineModeEnabled(Intent intent)
    {
        return intent.GetBooleanExtra(IsAuthenticationOfflineModeEnabled, false);
    }

    private static string GetTokenFolderPath(string appStoragePath)
    {
        return Path.Combine(appStoragePath, TokenFolderName);
    }

    /// <summary>
    /// Creates the storage root and its working, temp and token subfolders, builds the
    /// authentication settings, stores the fake-token flag and key, and then passes everything to
    /// the layer's InitialStartAsync.
    /// </summary>
    private static async Task<ApplicationLayerStartResult> StartApplicationLayerAsync(AndroidAuthenticationType selectedAuthenticationType,
                                                                                      string databasePath,
                                                                                      string appStoragePath,
                                                                                      string globalConfigRootFolderPath,
                                                                                      string imagesAndDocumentsFolderPath,
                                                                                      string salesFolderFolderPath,
                                                                                      string tokenData,
                                                                                      string dbKey,
                                                                                      bool isAuthenticationOfflineModeEnabled,
                                                                                      IssueReporterAndroidPlatform issueReporterAndroidPlatform,
                                                                                      ICultureConverter cultureConverter)
    {
        var dbMainStoragePath = appStoragePath;
        CreateDirectoryIfNotExist(dbMainStoragePath);

        //Token
        var workingFolderPath = Path.Combine(appStoragePath, WorkingFolderName);
        CreateDirectoryIfNotExist(workingFolderPath);

        var tempFolderPath = Path.Combine(appStoragePath, TempFolderName);
        CreateDirectoryIfNotExist(tempFolderPath);

        var tokenFolderPath = GetTokenFolderPath(appStoragePath);
        CreateDirectoryIfNotExist(tokenFolderPath);

        // Splits the full database path into folder and file name. For example, "/a/b/main.db"
        // gives "/a/b" and "main.db".
        var dataBaseFolderPath = Path.GetDirectoryName(databasePath);
        var databaseName = Path.GetFileName(databasePath);

        IExternalPricing externalPricing = new AndroidExternalPricingEngine();

        var authenticationSettings = selectedAuthenticationType == AndroidAuthenticationType.Logon
                                   ? new AndroidAuthenticationSettings(tokenFolderPath, tokenData)
                                   : new AndroidFederatedAuthenticationSettings(tokenFolderPath, tokenData, isAuthenticationOfflineModeEnabled);

        // Must run before the call below, because DebugMode is read from this flag.
        _isFakeToken = GetTokenIsFake(tokenData);

        DbKey = dbKey;

        var result = await AndroidApplicationLayerState.Instance.InitialStartAsync(workingFolderPath,
                                                                    dbMainStoragePath,
                                                                    dataBaseFolderPath,
                                                                    tempFolderPath,
                                                                    authenticationSettings,
                                                                    globalConfigRootFolderPath,
                                                                    imagesAndDocumentsFolderPath,
                                                                    salesFolderFolderPath,
                                                                    databaseName,
                                                                    (IPrintEngine)null,
                                                                    externalPricing,
                                                                    GetAppVersion(),
                                                                    issueReporterAndroidPlatform,
                                                                    () => { },
                                                                    cultureConverter,
                                                                    DebugMode,
                                                                    DbKey,
                                                                    new AndroidStitchDirPhotoManager());
        return result;
    }

    private static void CreateDirectoryIfNotExist(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }

    private static string GetAppVersion()
    {
        var version = typeof(WebViewActivity).GetTypeInfo().Assembly.GetName().Version;
        var major = version.Major;
        var minor = version.Minor;
        var build = version.Build;
        var revision = version.Revision;

        return $"Android_{major}.{minor}.{build}.{revision}";
    }

    /// <summary>
    /// Treats a token as fake when it is empty or whitespace, when it has no Token/SessionId
    /// element, or when SessionId is "fake" in any case. For example,
    /// "&lt;Token&gt;&lt;SessionId&gt;FAKE&lt;/SessionId&gt;&lt;/Token&gt;" is fake, while a
    /// SessionId of "abc" is not. Malformed XML makes XDocument.Load throw.
    /// </summary>
    private static bool GetTokenIsFake(string tokenData)
    {
        var isFake = true;

        if (!string.IsNullOrWhiteSpace(tokenData))
        {
            using var sr = new StringReader(tokenData);
            var document = System.Xml.Linq.XDocument.Load(sr);
            var element = document.Element(TokenElementNames.RootElementName)?.Element(TokenElementNames.SessionIdElementName);

            isFake = element is null || element.Value.Equals(TokenElementNames.FakeSessionIdElementValue, StringComparison.InvariantCultureIgnoreCase);
        }

        return isFake;
    }
}
