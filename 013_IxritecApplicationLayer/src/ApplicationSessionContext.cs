/*
 * Holds the process-wide state of one application session in a singleton created on first use.
 * Startup code injects platform services, folders, database names and settings through the
 * internal Set methods, and the guarded getters throw ArgumentNullException naming the property
 * when they are read before their setter has run. SetCurrentUserAsync must run before the members
 * that read CurrentUser, because they take permissions, week settings, statistics and sync modes
 * from that user. Those members include SetBackgroundSynchronizationAsync, SetCurrentActivityAsync
 * and, on Windows, the update check. Sync, monitoring, issue-upload and customer notifications
 * come in through the internal On and Raise methods and go out as public events; some are posted
 * to the UI synchronization context, and some failure events are dropped in offline authentication
 * mode. The class also checks for application updates with a 10-second timeout and a 15-minute
 * cache, and deletes user data on request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AppSynchronizationContext;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Core.ReportIssues;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Core.SuspendedObjects;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Core.Updates;
using Ixritec.ApplicationLayer.Core.VisitModules;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.IO;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.Statistics;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Repository;
using Ixritec.Sync.Client.Core;
using Ixritec.Updater.Contract;
using ISynchronization = Ixritec.Sync.Client.Core.ISynchronization;
using IAesEncryption = Ixritec.ApplicationLayer.Core.IAesEncryption;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Core;

namespace Ixritec.ApplicationLayer
{
    /// <summary>
    /// The single instance is reached through Instance, and the private constructor stops other
    /// code from creating a second one.
    /// </summary>
    public class ApplicationSessionContext
    {
        /// <summary>
        /// These keys name values kept in the IApplicationSettings instance that
        /// SetApplicationSettings creates. The two update-check keys let a later check fall back to
        /// the last answer the server gave.
        /// </summary>
        private const string LastUpdateCheckDeadlineSetting = "LastUpdateCheckDeadline";
        private const string IsAnotherUserSynchronizedSetting = "IsAnotherUserSynchronized";
        private const string LastUpdateCheckIsUpdateAvailableSetting = "LastUpdateCheckAvailable";
        /// <summary>
        /// {0} is replaced by the server base path with its trailing slashes removed; see
        /// FederatedLoginUrl.
        /// </summary>
        private const string FederatedLoginUrlPattern = "{0}/Webconsole/MobileUser";
        private const string LastAcknowledgedInstalledPackageSetting = "LastAcknowledgedInstalledPackage";
        private static ApplicationSessionContext _instance;

        /// <summary>
        /// PlatformTypeToString sends one of these strings with the device information, one string
        /// for each PlatformType value it handles.
        /// </summary>
        private const string iPhonePlatformType = "iPhone";
        private const string iPadPlatformType = "iPad";
        private const string WinPlatformType = "Windows";
        private const string NetPlatformType = ".Net";
        private const string AndroidPhonePlatformType = "Android Phone";
        private const string AndroidTabletPlatformType = "Android Tablet";

        /// <summary>
        /// A Windows update check made within this many minutes of the last successful one reuses
        /// the stored answer instead of asking the server again.
        /// </summary>
        private const int CheckForUpdatesCacheInMinutes = 15;

        /// <summary>
        /// Created once in the constructor and never replaced, so every caller of UploadSyncManager
        /// shares the same instance for the whole process.
        /// </summary>
        private readonly UploadSyncManager _uploadSyncManager;
        private User _currentUser;
        private StatisticsPresenter _currentUsersStatisticsPresenter;
        private CustomerActivity _currentCustomerActivity;
        private TokenStorage _tokenStorage;
        private IApplicationSynchronizationContext _applicationSynchronizationContext;
        private IFolder _tempFolder;
        private IFolder _workingFolder;
        private string _serverBasePath;
        private string _defaultLanguage;
        private string _databaseName;
        private string _alDatabaseName;
        private IBusinessLayerStateAlWrapper _businessLayerState;
        private IApplicationSettingsFactory _applicationSettingsFactory;
        private IGeographicCoordinatesProvider _geographicCoordinatesProvider;
        private IDispatcher _dispatcher;
        private ISynchronization _synchronizationEngine;
        private IDeviceInformation _deviceInformation;
        private string _frontendVersion;
        private AppLogger _logger;
        private IFolder _tokenFolder;
        private IFolder _configFolder;
        private IFileCryptographic _fileCryptographic;
        private IExcelWorkbookFactory _excelWorkbookFactory;
        private INetworkConnectivityFactory _networkConnectivityFactory;
        private INetworkClientFactory _networkClientFactory;
        private IHubConnection _hubConnection;
        private IBarcodeScanner _barcodeScanner;
        private IPrintEngine _printEngine;
        private IExternalPricing _externalPricing;
        private IAudioPlayer _audioPlayer;
        private IPushNotificationHttpClientFactory _pushNotificationHttpClientFactory;
        private IDirUploader _dirUploader;
        private IPhotoFactory _photoFactory;
        private IApplicationSettings _applicationSettings;
        private Database _alDatabase;
        private SuspendedObjectsPresenter _suspendedObjectsPresenter;
        private IAesEncryption _aesEncryption;
        private IClientCertificateFactory _clientCertificateFactory;
        private IDbConnectionFactory _connectionFactory;
        private Trip _trip;
        private IExternalCalendarManager _externalCalendarManager;
        private IAmazonStorageClientFactory _amazonStorageClientFactory;
        private IAzureStorageClientFactory _azureStorageClientFactory;
        private IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Not guarded; it stays null unless SetCheckSingleThreadAccesToDbFunc has been called.
        /// </summary>
        private Func<bool> _checkSingleThreadAccesToDbFunc;
        private IEnumerable<string> _supportedPrintTemplateFormats;
        private PlatformType _platformType;
        private ISecurityKeysHandler _securityKeysHandler;
        private DbKeyProvider _dbKeyProvider;
        private ExtendedConfigData _extendedConfigData;
        private IFolder _sharedDataFolder;
        private ApplicationModulesManager _applicationModulesManager;
        private IOneCodebaseModulesConfiguration _oneCodebaseModulesConfiguration;
        private ApplicationLanguageManager _applicationLanguageManager;
        private WeekSettings _weekSettings;
        private IFolder _imagesAndDocumentsFolder;
        private IFolder _digitalMerchandizingImagesFolder;
        private IFolder _monitoringImportPhotosFolder;
        private bool _debugMode;
        /// <summary>
        /// Replaced or cleared only through SetBackgroundSynchronizationAsync and
        /// DisposeBackgroundSynchronization.
        /// </summary>
        private BackgroundSynchronization _backgroundSynchronization;
        private StatisticTypePresenter _statisticTypePresenter;
        private ExternalCalendarSettings _externalCalendarSettings;
        private ExperimentalSettings _experimentalSettings;
        private OperationLogsManager _operationLogsManager;
        private UploadDirDataPresenter _uploadDirDataPresenter;
        /// <summary>
        /// Loaded by SetStoreRatingScaleAsync at the end of SetCurrentUserAsync; it is zero before
        /// that.
        /// </summary>
        private int _storeRatingScale;
        private bool _isFederatedLoginOn;
        private BarcodeGeneratorWrapper _barcodeGeneratorWrapper;
        /// <summary>
        /// True only when the user's mode is other than Disabled, even if
        /// _backgroundSynchronization is set.
        /// </summary>
        private bool _isBackgroundSyncEnabled;
        /// <summary>
        /// Initing becomes true when XamarinFormsInitializationIfNeededAsync starts. Inited becomes
        /// true only after all three initialization events have been awaited.
        /// </summary>
        private (bool Initing, bool Inited) _xamarinFormsInitialization = (false, false);
        private bool _isAuthenticationOfflineMode;
        /// <summary>
        /// Set together with the offline flag and consumed by IsFirstOfflineStart, which reports
        /// true only once.
        /// </summary>
        private bool _isFirstOfflineStart;
        private IStitchDirManager _stitchDirManager;
        private IFolder _databaseFolder;
        private IFolder _salesFolderFolder;
        private ICultureConverter _cultureConverter;
        /// <summary>
        /// Records that IsAnotherUserSynchronized has already reported true in this session, so a
        /// stored true is reported only once. SetIsAnotherUserSynchronized(false) clears it.
        /// </summary>
        private bool _wasCallIsAnotherUserSynchronizedWithTrueResult;
        /// <summary>
        /// Local time of the last successful server update check. It stays null until a check
        /// succeeds, and while it is null the cache is never used.
        /// </summary>
        private DateTime? _lastCheckForUpdates;
        private IImageMetadataProvider _imageMetadataProvider;
        private IAnalyticsProvider _analyticsProvider;

        private ApplicationSessionContext()
        {
            _uploadSyncManager = new UploadSyncManager();
        }

        public event EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> DirMonitoringSuccessful;
        public event EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> DirMonitoringFailed;
        public event EventHandler<UploadPackageEventArgs> IssuePackageUploaded;
        public event EventHandler<BackgroundSyncUploadPackageEventArgs> BackgroundSyncPackageUploaded;
        public event EventHandler<BackgroundSyncUploadPackageEventArgs> BackgroundSyncUploadingPackageFailed;
        public event EventHandler BackgroundSyncPackageDownloaded;
        public event EventHandler BackgroundSyncMissingUser;
        public event EventHandler BackgroundSyncProcessingDataStarted;
        public event EventHandler BackgroundSyncProcessingDataFinished;
        public event EventHandler<BackgroundSyncFailedEventArgs> BackgroundSyncFailed;
        public event EventHandler SyncWarningStatusChanged;
        public event EventHandler ExternalCalendarFailed;
        public event EventHandler<CustomerModificationProcessedEventArgs> CustomerModificationProcessed;
        public event XamarinFormsInitEventHandler XamarinFormsInitializationStarted;
        public event XamarinFormsInitEventHandler XamarinFormsInitializing;
        public event XamarinFormsInitEventHandler XamarinFormsInitializationFinished;
        internal event EventHandler<AllSceneForSceneTypeSentEventArgs> AllSceneForSceneTypeSent;
        /// <summary>
        /// Created on first access. Every member that calls Instance reaches this same object.
        /// </summary>
        public static ApplicationSessionContext Instance => _instance ?? (_instance = new ApplicationSessionContext());

        /// <summary>
        /// Like most getters below, this one throws ArgumentNullException when the value has not
        /// been set, instead of returning null. CallerMemberName puts the property name,
        /// "CurrentUser" here, into the exception.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    ThrowArgumentNullException();
                }

                return _currentUser;
            }
        }

        public WeekSettings WeekSettings
        {
            get
            {
                if (_weekSettings == null)
                {
                    ThrowArgumentNullException();
                }

                return _weekSettings;
            }
        }

        /// <summary>
        /// Null until SetCurrentTripAsync runs; unlike CurrentUser, reading it never throws.
        /// </summary>
        public Trip CurrentTrip => _trip;

        public CustomerActivity CurrentCustomerActivity => _currentCustomerActivity;

        public SuspendedObjectsPresenter SuspendedObjectsPresenter => _suspendedObjectsPresenter;

        public string DefaultLanguage => _defaultLanguage;

        public bool IsFederatedLoginOn => _isFederatedLoginOn;

        /// <summary>
        /// For a base path of "srv//", TrimEnd removes every trailing slash and the result is
        /// "srv/Webconsole/MobileUser".
        /// </summary>
        public string FederatedLoginUrl
        {
            get
            {
                return string.Format(
                    FederatedLoginUrlPattern,
                    _serverBasePath.TrimEnd('/'));
            }
        }

        /// <summary>
        /// Goes through CurrentUser, so it throws when no user has been set.
        /// </summary>
        public Task<bool> IsLockscreenProtectionRequiredAsync()
        {
            return CurrentUser.Configuration.GetIsLockscreenProtectionRequiredAsync();
        }

        /// <summary>
        /// Lets callers test for a logger without triggering the exception that Logger throws.
        /// </summary>
        public bool IsAvailableLogger => _logger != null;
        public AppLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    ThrowArgumentNullException();
                }

                return _logger;
            }
        }

        /// <summary>
        /// This can be non-null while IsBackgroundSyncEnabled is false;
        /// SetBackgroundSynchronizationAsync explains that case.
        /// </summary>
        public BackgroundSynchronization BackgroundSynchronization => _backgroundSynchronization;
        public bool IsBackgroundSyncEnabled => _isBackgroundSyncEnabled;
        /// <summary>
        /// Created lazily. SetCurrentUserAsync clears the field for users without statistics
        /// permission, so the next read builds a fresh presenter.
        /// </summary>
        public StatisticTypePresenter StatisticTypePresenter => _statisticTypePresenter ?? (_statisticTypePresenter = new StatisticTypePresenter());

        public ExternalCalendarSettings ExternalCalendarSettings
        {
            get
            {
                if (_externalCalendarSettings == null)
                {
                    ThrowArgumentNullException();
                }

                return _externalCalendarSettings;
            }
        }

        public ExperimentalSettings ExperimentalSettings
        {
            get
            {
                if (_experimentalSettings == null)
                {
                    ThrowArgumentNullException();
                }

                return _experimentalSettings;
            }
        }

        public IImageMetadataProvider ImageMetadataProvider
        {
            get
            {
                if (_imageMetadataProvider == null)
                {
                    ThrowArgumentNullException();
                }

                return _imageMetadataProvider;
            }
        }

        public IAnalyticsProvider AnalyticsProvider
        {
            get
            {
                if (_analyticsProvider == null)
                {
                    ThrowArgumentNullException();
                }

                return _analyticsProvider;
            }
        }

        /// <summary>
        /// Zero until SetCurrentUserAsync has loaded the scale.
        /// </summary>
        public int StoreRatingScale => _storeRatingScale;

        /// <summary>
        /// Unlike the guarded getters, this one never throws. When SetDirDataPresenter has not run,
        /// it creates a plain UploadDirDataPresenter and keeps it.
        /// </summary>
        public UploadDirDataPresenter UploadDirDataPresenter
        {
            get
            {
                if (_uploadDirDataPresenter == null)
                {
                    _uploadDirDataPresenter = new UploadDirDataPresenter();
                }

                return _uploadDirDataPresenter;
            }
        }

        public UploadSyncManager UploadSyncManager => _uploadSyncManager;

        public bool IsAuthenticationOfflineMode => _isAuthenticationOfflineMode;

        /// <summary>
        /// True only when a stitch manager was injected and the current DIR presenter is the
        /// background type. Reading it can create the default presenter through
        /// UploadDirDataPresenter.
        /// </summary>
        public bool AllowStitchDirPhoto => _stitchDirManager != null && UploadDirDataPresenter.Type == UploadDirDataPresenterType.Background;
       
        public IBarcodeScanner BarcodeScanner => _barcodeScanner;

        internal IAudioPlayer AudioPlayer => _audioPlayer;

        public IApplicationSettingsFactory ApplicationSettingsFactory
        {
            get
            {
                if (_applicationSettingsFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _applicationSettingsFactory;
            }
        }

        internal IFileCryptographic FileCryptographic
        {
            get
            {
                if (_fileCryptographic == null)
                {
                    ThrowArgumentNullException();
                }

                return _fileCryptographic;
            }
        }

        internal IFolder TempFolder
        {
            get
            {
                if (_tempFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _tempFolder;
            }
        }

        internal IFolder ConfigFolder
        {
            get
            {
                if (_configFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _configFolder;
            }
        }

        /// <summary>
        /// Not guarded; it returns null until SetOperationLogsManager runs.
        /// </summary>
        internal OperationLogsManager OperationLogsManager => _operationLogsManager;

        public ApplicationModulesManager ApplicationModulesManager
        {
            get
            {
                if (_applicationModulesManager == null)
                {
                    ThrowArgumentNullException();
                }

                return _applicationModulesManager;
            }
        }

        public ApplicationLanguageManager ApplicationLanguageManager
        {
            get
            {
                if (_applicationLanguageManager == null)
                {
                    ThrowArgumentNullException();
                }

                return _applicationLanguageManager;
            }
        }

        public IOneCodebaseModulesConfiguration OneCodebaseModulesConfiguration
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null)
                {
                    ThrowArgumentNullException();
                }

                return _oneCodebaseModulesConfiguration;
            }
        }

        /// <summary>
        /// Reading this property changes state. With the stored setting "True" and the flag clear,
        /// the first read returns true and sets the flag, and every later read returns false until
        /// SetIsAnotherUserSynchronized(false) clears it. A missing or unparsable setting reads as
        /// false.
        /// </summary>
        public bool IsAnotherUserSynchronized
        {
            get
            {
                var isAnotherUserSynchronizedSettingValue = GetBoolSetting(IsAnotherUserSynchronizedSetting);
                var isAnotherUserSynchronized = isAnotherUserSynchronizedSettingValue && !_wasCallIsAnotherUserSynchronizedWithTrueResult;
                if (isAnotherUserSynchronizedSettingValue)
                {
                    _wasCallIsAnotherUserSynchronizedWithTrueResult = true;
                }

                return isAnotherUserSynchronized;
            }
        }

        public BarcodeGeneratorWrapper BarcodeGenerator
        {
            get
            {
                if (_barcodeGeneratorWrapper == null)
                {
                    ThrowArgumentNullException();
                }

                return _barcodeGeneratorWrapper;
            }
        }

        public INetworkConnectivityFactory NetworkConnectivityFactory
        {
            get
            {
                if (_networkConnectivityFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _networkConnectivityFactory;
            }
        }

        internal (bool Initing, bool Inited) XamarinFormsInitializationInfo => _xamarinFormsInitialization;

        /// <summary>
        /// Same test as ExitsCurrentUser; it lets code check for a user without the exception that
        /// CurrentUser throws.
        /// </summary>
        internal bool ExistCurrentUser => _currentUser != null;

        /// <summary>
        /// SetCurrentUserAsync sets this only when the user may view statistics, and the activity
        /// and trip setters read it only after the same permission check.
        /// </summary>
        private StatisticsPresenter CurrentStatisticsPresenter
        {
            get
            {
                if (_currentUsersStatisticsPresenter == null)
                {
                    ThrowArgumentNullException();
                }

                return _currentUsersStatisticsPresenter;
            }
        }

        internal IStitchDirManager StitchDirManager
        {
            get
            {
                if (_stitchDirManager == null)
                {
                    ThrowArgumentNullException();
                }

                return _stitchDirManager;
            }
        }

        /// <summary>
        /// Refreshed from the user configuration on each call to SetCurrentUserAsync.
        /// </summary>
        public bool IsUploadDataBeforeFullSyncForced { get; private set; }

        /// <summary>
        /// In offline authentication mode this returns "no update" at once. Otherwise two async
        /// void workers race to set one TaskCompletionSource: CheckForApplicationUpdates and a
        /// 10-second timer. Whichever calls TrySetResult first decides the result, and the later
        /// call has no effect. The check cancels the timer when it finishes, and the timer answers
        /// "no update" if the check is still running after 10 seconds.
        /// </summary>
        public async Task<ApplicationUpdateCheckResult> CheckForApplicationUpdatesAsync()
        {
            ApplicationUpdateCheckResult result;

            if (IsAuthenticationOfflineMode)
            {
                result = new ApplicationUpdateCheckResult(new UpdateCheckResult { IsUpdateAvailable = false });
                return result;
            }

            var taskCompletionSource = new TaskCompletionSource<ApplicationUpdateCheckResult>();
            var timeoutCancellationToken = new CancellationTokenSource();
            CheckForApplicationUpdates(taskCompletionSource, timeoutCancellationToken);

            const int timeoutInSeconds = 10;
            SetApplicationUpdateCheckResultWhenTimeoutFinished(taskCompletionSource, timeoutInSeconds, timeoutCancellationToken);
            result = await taskCompletionSource.Task;

            return result;
        }

        /// <summary>
        /// The provider call runs on a thread-pool thread through Task.Run, and the local function
        /// writes into the captured result. The result stays null when the provider returns no
        /// coordinates. withHighAccuracy selects HighAccuracy; otherwise LowAccuracy is used.
        /// </summary>
        public async Task<Infrastructure.GeographicCoordinates> GetCurrentGeographicCoordinatesAsync(bool withHighAccuracy = false)
        {
            Infrastructure.GeographicCoordinates result = null;

            void Action()
            {
                var accuracy = withHighAccuracy ? GeographicCoordinatesProviderAccuracy.HighAccuracy : GeographicCoordinatesProviderAccuracy.LowAccuracy;
                var coordinates = GeographicCoordinatesProvider.GetCurrentCoordinates(accuracy);
                if (coordinates != null)
                {
                    result = new Infrastructure.GeographicCoordinates(coordinates);
                }
            }

            await Task.Run((Action)Action);
            return result;
        }

        internal IFolder WorkingFolder
        {
            get
            {
                if (_workingFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _workingFolder;
            }
        }
        internal IFolder SharedDataFolder
        {
            get
            {
                if (_sharedDataFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _sharedDataFolder;
            }
        }

        internal IFolder DatabaseFolder
        {
            get
            {
                if (_databaseFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _databaseFolder;
            }
        }

        /// <summary>
        /// Not guarded; it is null until SetSalesFolderFolder runs.
        /// </summary>
        internal IFolder SalesFolderFolder => _salesFolderFolder;

        internal IFolder TokenFolder
        {
            get
            {
                if (_tokenFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _tokenFolder;
            }
        }

        internal IPhotoFactory PhotoFactory
        {
            get
            {
                if (_photoFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _photoFactory;
            }
        }

        /// <summary>
        /// Not guarded, yet FederatedLoginUrl needs it set before it is read.
        /// </summary>
        internal string ServerBasePath => _serverBasePath;

        internal TokenStorage TokenStorage
        {
            get
            {
                if (_tokenStorage == null)
                {
                    ThrowArgumentNullException();
                }

                return _tokenStorage;
            }
        }

        /// <summary>
        /// A blank or whitespace name counts as unset here, not only null; the same holds for
        /// AlDatabaseName and FrontendVersion.
        /// </summary>
        internal string DatabaseName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_databaseName))
                {
                    ThrowArgumentNullException();
                }

                return _databaseName;
            }
        }

        internal string AlDatabaseName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_alDatabaseName))
                {
                    ThrowArgumentNullException();
                }

                return _alDatabaseName;
            }
        }

        internal IBusinessLayerStateAlWrapper BusinessLayerStateAlWrapper
        {
            get
            {
                if (_businessLayerState == null)
                {
                    ThrowArgumentNullException();
                }

                return _businessLayerState;
            }
        }

        internal IGeographicCoordinatesProvider GeographicCoordinatesProvider
        {
            get
            {
                if (_geographicCoordinatesProvider == null)
                {
                    ThrowArgumentNullException();
                }

                return _geographicCoordinatesProvider;
            }
        }

        internal IDispatcher Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                {
                    ThrowArgumentNullException();
                }

                return _dispatcher;
            }
        }

        internal IPrintEngine PrintEngine
        {
            get
            {
                if (_printEngine == null)
                {
                    ThrowArgumentNullException();
                }

                return _printEngine;
            }
        }

        internal IExternalPricing ExternalPricing
        {
            get
            {
                if (_externalPricing == null)
                {
                    ThrowArgumentNullException();
                }

                return _externalPricing;
            }
        }

        internal ISynchronization SynchronizationEngine
        {
            get
            {
                if (_synchronizationEngine == null)
                {
                    ThrowArgumentNullException();
                }

                return _synchronizationEngine;
            }
        }

        internal IDeviceInformation DeviceInformation
        {
            get
            {
                if (_deviceInformation == null)
                {
                    ThrowArgumentNullException();
                }

                return _deviceInformation;
            }
        }

        internal string FrontendVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_frontendVersion))
                {
                    ThrowArgumentNullException();
                }

                return _frontendVersion;
            }
        }

        internal IExcelWorkbookFactory ExcelWorkbookFactory
        {
            get
            {
                if (_excelWorkbookFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _excelWorkbookFactory;
            }
        }

        internal INetworkClientFactory NetworkClientFactory
        {
            get
            {
                if (_networkClientFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _networkClientFactory;
            }
        }

        internal IHubConnection HubConnection
        {
            get
            {
                if (_hubConnection == null)
                {
                    ThrowArgumentNullException();
                }

                return _hubConnection;
            }
        }

        /// <summary>
        /// Not guarded; it is null until SetAlDatabase runs.
        /// </summary>
        internal Database AlDatabase => _alDatabase;

        internal IPushNotificationHttpClientFactory PushNotificationHttpClientFactory
        {
            get
            {
                if (_pushNotificationHttpClientFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _pushNotificationHttpClientFactory;
            }
        }

        internal IDirUploader DirUploader
        {
            get
            {
                if (_dirUploader == null)
                {
                    ThrowArgumentNullException();
                }

                return _dirUploader;
            }
        }

        internal IAesEncryption AesEncryption
        {
            get
            {
                if (_aesEncryption == null)
                {
                    ThrowArgumentNullException();
                }

                return _aesEncryption;
            }
        }

        internal IClientCertificateFactory ClientCertificateFactory
        {
            get
            {
                if (_clientCertificateFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _clientCertificateFactory;
            }
        }

        internal IDbConnectionFactory ConnectionFactory
        {
            get
            {
                if (_connectionFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _connectionFactory;
            }
        }

        internal IExternalCalendarManager ExternalCalendarManager
        {
            get
            {
                if (_externalCalendarManager == null)
                {
                    ThrowArgumentNullException();
                }

                return _externalCalendarManager;
            }
        }

        internal IAzureStorageClientFactory AzureStorageClientFactory
        {
            get
            {
                if (_azureStorageClientFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _azureStorageClientFactory;
            }
        }

        internal IAmazonStorageClientFactory AmazonStorageClientFactory
        {
            get
            {
                if (_amazonStorageClientFactory == null)
                {
                    ThrowArgumentNullException();
                }

                return _amazonStorageClientFactory;
            }
        }

        internal IConfigurationProvider ConfigurationProvider
        {
            get
            {
                if (_configurationProvider == null)
                {
                    ThrowArgumentNullException();
                }

                return _configurationProvider;
            }
        }

        public IFolder ImagesAndDocumentsFolder
        {
            get
            {
                if (_imagesAndDocumentsFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _imagesAndDocumentsFolder;
            }
        }

        public IFolder DigitalMerchandizingImagesFolder
        {
            get
            {
                if (_digitalMerchandizingImagesFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _digitalMerchandizingImagesFolder;
            }
        }

        public IFolder MonitoringImportPhotosFolder
        {
            get
            {
                if (_monitoringImportPhotosFolder == null)
                {
                    ThrowArgumentNullException();
                }

                return _monitoringImportPhotosFolder;
            }
        }

        public bool DebugMode => _debugMode;

        public DbKeyProvider DbKeyProvider
        {
            get
            {
                if (_dbKeyProvider == null)
                {
                    ThrowArgumentNullException();
                }

                return _dbKeyProvider;
            }
        }

        internal Func<bool> CheckSingleThreadAccesToDbFunc => _checkSingleThreadAccesToDbFunc;

        internal IEnumerable<string> SupportedPrintTemplateFormats => _supportedPrintTemplateFormats;
        internal PlatformType PlatformType => _platformType;
        /// <summary>
        /// Reads the platform through Instance, which is this same singleton. It is true for
        /// AndroidPhone and AndroidTablet only.
        /// </summary>
        internal bool IsAndroidPlatform => Instance.PlatformType == PlatformType.AndroidPhone || Instance.PlatformType == PlatformType.AndroidTablet;

        internal ISecurityKeysHandler SecurityKeysHandler
        {
            get
            {
                if (_securityKeysHandler == null)
                {
                    ThrowArgumentNullException();
                }

                return _securityKeysHandler;
            }
        }

        internal ExtendedConfigData ExtendedConfigData => _extendedConfigData;

        /// <summary>
        /// The Set methods store their argument as given, with no null check, so passing null makes
        /// the matching guarded getter throw again.
        /// </summary>
        internal void SetTempFolder(IFolder tempFolder)
        {
            _tempFolder = tempFolder;
        }

        internal void SetTokenFolder(IFolder tokenFolder)
        {
            _tokenFolder = tokenFolder;
        }

        internal void SetConfigFolder(IFolder configFolder)
        {
            _configFolder = configFolder;
        }

        internal void SetWorkingFolder(IFolder workingFolder)
        {
            _workingFolder = workingFolder;
        }

        internal void SetSharedDataFolder(IFolder sharedDataFolder)
        {
            _sharedDataFolder = sharedDataFolder;
        }

        internal void SetDatabaseFolder(IFolder databaseFolder)
        {
            _databaseFolder = databaseFolder;
        }

        internal void SetSalesFolderFolder(IFolder salesFolderFolder)
        {
            _salesFolderFolder = salesFolderFolder;
        }

        internal void SetServerBasePath(string serverBasePath)
        {
            _serverBasePath = serverBasePath;
        }

        /// <summary>
        /// When a culture converter has been injected, the language code is passed through it
        /// first, so SetCultureConverter has to run earlier for the conversion to apply. A blank
        /// result is stored but leaves the current culture unchanged. Any other value becomes a
        /// CultureInfo, and new CultureInfo throws CultureNotFoundException for a name it does not
        /// recognize.
        /// </summary>
        internal void SetDefaultLanguage(string defaultLanguage)
        {
            _defaultLanguage = _cultureConverter != null
                ? _cultureConverter.Convert(defaultLanguage)
                : defaultLanguage;
            if (string.IsNullOrWhiteSpace(_defaultLanguage))
            {
                return;
            }

            var cultureInfo = new CultureInfo(_defaultLanguage);
            CurrentCulture.Instance.Set(cultureInfo);
        }

        internal void SetIsFederatedLoginOn(bool isFederatedLoginOn)
        {
            _isFederatedLoginOn = isFederatedLoginOn;
        }

        internal void SetImagesAndDocumentsFolder(IFolder imagesAndDocumentsFolder)
        {
            _imagesAndDocumentsFolder = imagesAndDocumentsFolder;
        }

        internal void SetDigitalMerchandizingImagesFolder(IFolder digitalMerchandizingImagesFolder)
        {
            _digitalMerchandizingImagesFolder = digitalMerchandizingImagesFolder;
        }

        internal void SetMonitoringImportPhotosFolder(IFolder monitoringImportPhotosFolder)
        {
            _monitoringImportPhotosFolder = monitoringImportPhotosFolder;
        }

        internal void SetApplicationModulesConfiguration(ApplicationModulesManager applicationModulesManager)
        {
            _applicationModulesManager = applicationModulesManager;
        }

        internal void SetApplicationLanguageManager(ApplicationLanguageManager applicationLanguageManager)
        {
            _applicationLanguageManager = applicationLanguageManager;
        }

        /// <summary>
        /// This must run before PostInUiContext, OnSyncWarningStatusChanged or an external calendar
        /// failure, because all three hand work to this context.
        /// </summary>
        internal void SetSynchronizationUiContext(IApplicationSynchronizationContext applicationSynchronizationContext)
        {
            _applicationSynchronizationContext = applicationSynchronizationContext;
        }

        /// <summary>
        /// Creates the settings instance once from the factory. IsAnotherUserSynchronized, the
        /// update check and the acknowledged-package helpers all read and write through that
        /// instance.
        /// </summary>
        internal void SetApplicationSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _applicationSettingsFactory = applicationSettingsFactory;
            _applicationSettings = _applicationSettingsFactory.Create();
        }

        /// <summary>
        /// The action is handed to the injected synchronization context, which runs it on the UI
        /// side instead of on the calling thread.
        /// </summary>
        internal void PostInUiContext(Action postAction)
        {
            _applicationSynchronizationContext.Post(postAction);
        }

        internal void SetTokenStorage(TokenStorage tokenStorage)
        {
            _tokenStorage = tokenStorage;
        }

        internal void SetDatabaseName(string databaseName)
        {
            _databaseName = databaseName;
        }

        internal void SetAlDatabaseName(string alDatabaseName)
        {
            _alDatabaseName = alDatabaseName;
        }

        internal void SetBusinessLayerStateAlWrapper(IBusinessLayerStateAlWrapper businessLayerState)
        {
            _businessLayerState = businessLayerState;
        }

        internal void SetGeographicCoordinatesProvider(IGeographicCoordinatesProvider geographicCoordinatesProvider)
        {
            _geographicCoordinatesProvider = geographicCoordinatesProvider;
        }

        internal void SetDispatcher(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        internal void SetPrintEngine(IPrintEngine printEngine)
        {
            _printEngine = printEngine;
        }

        internal void SetExternalPricing(IExternalPricing externalPricing)
        {
            _externalPricing = externalPricing;
        }

        internal void SetSynchronizationEngine(ISynchronization synchronizationEngine)
        {
            _synchronizationEngine = synchronizationEngine;
        }

        internal void SetDeviceInformatio(IDeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
        }

        internal void SetFrontendVersion(string frontendVersion)
        {
            _frontendVersion = frontendVersion;
        }

        /// <summary>
        /// IsAvailableLogger becomes true once this runs with a non-null logger.
        /// </summary>
        internal void SetAppLogger(AppLogger logger)
        {
            _logger = logger;
        }

        internal void SetNetworkConnectivityFactory(INetworkConnectivityFactory networkConnectivityFactory)
        {
            _networkConnectivityFactory = networkConnectivityFactory;
        }

        internal void SetFileCryptographic(IFileCryptographic fileCryptographic)
        {
            _fileCryptographic = fileCryptographic;
        }

        internal void SetExcelWorkbookFactory(IExcelWorkbookFactory excelWorkbookFactory)
        {
            _excelWorkbookFactory = excelWorkbookFactory;
        }

        internal void SetNetworkClientFactory(INetworkClientFactory networkClientFactory)
        {
            _networkClientFactory = networkClientFactory;
        }

        internal void SetHubConnection(IHubConnection hubConnection)
        {
            _hubConnection = hubConnection;
        }

        internal void SetBarcodeScanner(IBarcodeScanner barcodeScanner)
        {
            _barcodeScanner = barcodeScanner;
        }

        internal void SetAudioPlayer(IAudioPlayer audioPlayer)
        {
            _audioPlayer = audioPlayer;
        }

        internal void SetPushNotificationHttpClientFactory(IPushNotificationHttpClientFactory pushNotificationHttpClientFactory)
        {
            _pushNotificationHttpClientFactory = pushNotificationHttpClientFactory;
        }

        internal void SetPhotoFactory(IPhotoFactory photoFactory)
        {
            _photoFactory = photoFactory;
        }

        internal void SetDirUploader(IDirUploader dirUploader)
        {
            _dirUploader = dirUploader;
        }

        /// <summary>
        /// No user, or a user without a DIR license, gets None. A licensed user gets Background
        /// when IsDirExceedraRir is set and Foreground otherwise.
        /// </summary>
        internal void SetDirDataPresenter(User user)
        {
            var type = UploadDirDataPresenterType.None;
            if (user != null && user.BlUser.ExistsDirLicense)
            {
                if (user.BlUser.IsDirExceedraRir)
                {
                    type = UploadDirDataPresenterType.Background;
                }
                else
                {
                    type = UploadDirDataPresenterType.Foreground;
                }
            }

            SetDirDataPresenter(type);
        }

        /// <summary>
        /// Disposes the previous presenter before replacing it, so only the new presenter stays
        /// active.
        /// </summary>
        internal void SetDirDataPresenter(UploadDirDataPresenterType type)
        {
            if (_uploadDirDataPresenter != null)
            {
                _uploadDirDataPresenter.Dispose();
            }

            switch (type)
            {
                case UploadDirDataPresenterType.Background:
                    _uploadDirDataPresenter = new BackgroundUploadDirDataPresenter();
                    break;
                case UploadDirDataPresenterType.Foreground:
                    _uploadDirDataPresenter = new ForegroundUploadDirDataPresenter();
                    break;
                case UploadDirDataPresenterType.None:
                    _uploadDirDataPresenter = new UploadDirDataPresenter();
                    break;
                default:
                    break;
            }
        }

        internal void SetAlDatabase(Database database)
        {
            _alDatabase = database;
        }

        internal void SetAesEncryption(IAesEncryption aesEncryption)
        {
            _aesEncryption = aesEncryption;
        }

        internal void SetClientCertificateFactory(IClientCertificateFactory clientCertificateFactory)
        {
            _clientCertificateFactory = clientCertificateFactory;
        }

        internal void SetConnectionFactory(IDbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// The platform type decides IsAndroidPlatform, the platform string sent with the device
        /// information, and whether the update check contacts a server, which happens only for Win.
        /// </summary>
        internal void SetPlatformType(PlatformType platformType)
        {
            _platformType = platformType;
        }

        internal void SetSecurityKeysHandler(ISecurityKeysHandler securityKeysHandler)
        {
            _securityKeysHandler = securityKeysHandler;
        }

        internal void SetDbKeyProvider(DbKeyProvider keyProvider)
        {
            _dbKeyProvider = keyProvider;
        }

        internal void SetExtendedConfigurationData(ExtendedConfigData extendedConfigData)
        {
            _extendedConfigData = extendedConfigData;
        }

        /// <summary>
        /// Needs a user set by SetCurrentUserAsync. When that user may view statistics, the
        /// available time sets are recomputed for the new activity.
        /// </summary>
        internal async Task SetCurrentActivityAsync(CustomerActivity customerActivity)
        {
            _currentCustomerActivity = customerActivity;
            if (await _currentUser.Permissions.HasPermissionToViewStatisticsAsync())
            {
                CurrentStatisticsPresenter.UpdateAvailableTimeSets();
            }
        }

        /// <summary>
        /// Works like SetCurrentActivityAsync but for the trip, with the same user and permission
        /// requirements.
        /// </summary>
        internal async Task SetCurrentTripAsync(Trip trip)
        {
            _trip = trip;
            if (await _currentUser.Permissions.HasPermissionToViewStatisticsAsync())
            {
                CurrentStatisticsPresenter.UpdateAvailableTimeSets();
            }
        }

        /// <summary>
        /// The steps run in this order: save the login name, read the forced-upload flag, build or
        /// drop the statistics presenters by permission, derive week settings, run business-layer
        /// work through CustomTaskScheduler, and finally load the store rating scale.
        /// CurrentStatisticsPresenter, WeekSettings and StoreRatingScale are valid only after this
        /// method finishes.
        /// </summary>
        internal async Task SetCurrentUserAsync(User user)
        {
            _currentUser = user;
            if (_currentUser != null)
            {
                // The login name is saved only when the user is not null.
                CurrentUserLogin.SaveLogin(_currentUser.LoginName);
            }

            IsUploadDataBeforeFullSyncForced = await _currentUser.Configuration.GetIsUploadDataBeforeFullSyncForcedAsync();

            if (await _currentUser.Permissions.HasPermissionToViewStatisticsAsync())
            {
                _currentUsersStatisticsPresenter = await _currentUser.GetStatisticsPresenterAsync();
                // A new user starts with default statistic types rather than the ones left by the
                // previous user.
                StatisticTypePresenter.ResetStatisticTypes();
            }
            else
            {
                _currentUsersStatisticsPresenter = null;
                _statisticTypePresenter = null;
            }

            await SetWeekSettings(user);
            await CustomTaskScheduler.Schedule(() =>
            {
                // Device information with the frontend version and platform string is written on
                // every platform except Android.
                if (!Instance.IsAndroidPlatform)
                {
                    user.BlUser.SetDeviceInformationFrontendVersion(FrontendVersion, PlatformTypeToString(PlatformType), DeviceInformation.DeviceType, DeviceInformation.DeviceOperationSystem);
                }

                // update search fields for full text search
                var productSearchFieldConfiguration = user.BlUser.ProductSearchFieldConfiguration;
                var productSearchFields = productSearchFieldConfiguration.GetProductSearchFields();
                productSearchFieldConfiguration.ApplyFieldsForFullTextSearch(productSearchFields);

                // Orders are treated like products: their configured search fields are applied to
                // full-text search.
                var orderSearchFieldConfiguration = user.BlUser.OrderSearchFieldConfiguration;
                var fields = orderSearchFieldConfiguration.GetOrderSearchFields();
                orderSearchFieldConfiguration.ApplyFieldsForFullTextSearch(fields);

            });
            await SetStoreRatingScaleAsync();
        }

        internal void SetSuspendedObjectsPresenter(SuspendedObjectsPresenter suspendedObjectsPresenter)
        {
            _suspendedObjectsPresenter = suspendedObjectsPresenter;
        }

        internal void SetExternalCalendarManager(IExternalCalendarManager externalCalendarManager)
        {
            _externalCalendarManager = externalCalendarManager;
        }

        internal void SetAzureStorageClientFactory(IAzureStorageClientFactory azureStorageClientFactory)
        {
            _azureStorageClientFactory = azureStorageClientFactory;
        }

        internal void SetAmazonStorageClientFactory(IAmazonStorageClientFactory amazonStorageClientFactory)
        {
            _amazonStorageClientFactory = amazonStorageClientFactory;
        }

        internal void SetConfigurationProvider(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        internal void SetCheckSingleThreadAccesToDbFunc(Func<bool> checkSingleThreadAccesToDbFunc)
        {
            _checkSingleThreadAccesToDbFunc = checkSingleThreadAccesToDbFunc;
        }

        /// <summary>
        /// The converter maps the platform to the print template formats it can use, and
        /// SupportedPrintTemplateFormats returns that result.
        /// </summary>
        internal void SetSupportedPrintTemplateFormats(PlatformType platformType)
        {
            var converter = new PrintTemplatePlatformToFormatsConverter();
            _supportedPrintTemplateFormats = converter.Convert(platformType);
        }

        internal void SetDebugMode(bool debugMode)
        {
            _debugMode = debugMode;
        }

        /// <summary>
        /// Needs a current user, because both modes are read from its configuration. The previous
        /// instance is disposed and the enabled flag cleared first, so if reading the modes throws,
        /// background sync stays off.
        /// </summary>
        internal async Task SetBackgroundSynchronizationAsync()
        {
            _isBackgroundSyncEnabled = false;
            DisposeBackgroundSynchronization();
            var mode = await GetBackgroundSynchronizationModeAsync();
            var customerModificationSynchMode = await GetCustomerModificationSynchronizationModeAsync();

            if (mode != BackgroundSynchronizationMode.Disabled)
            {
                // Data may use a mobile connection in DataByAnyBlobsByWifi and AllByAny; blobs
                // only in AllByAny. AllByWifiOnly keeps both on Wi-Fi.
                var allowMobileConnectionForData = mode == BackgroundSynchronizationMode.DataByAnyBlobsByWifi || mode == BackgroundSynchronizationMode.AllByAny;
                var allowMobileConnectionForBlobs = mode == BackgroundSynchronizationMode.AllByAny;
                var backgroundSynchronization = new BackgroundSynchronization(allowMobileConnectionForData, allowMobileConnectionForBlobs);
                _backgroundSynchronization = backgroundSynchronization;
                _isBackgroundSyncEnabled = true;
            }
            else
            {
                // With the mode Disabled, an instance is still created when the user may create or edit
                // customers and customer changes sync automatically. IsBackgroundSyncEnabled stays
                // false in this case, so a non-null BackgroundSynchronization does not mean it is
                // enabled.
                var hasPermissionToCreateOrEditCustomer = await HasPermissionToCreateOrEditCustomerAsync();
                if (hasPermissionToCreateOrEditCustomer && customerModificationSynchMode == CustomerModificationSynchronizationMode.Automatically)
                {
                    var backgroundSynchronization = new BackgroundSynchronization(allowMobileConnectionForData: true, allowMobileConnectionForBlobs: false);
                    _backgroundSynchronization = backgroundSynchronization;
                }
            }
        }

        internal void SetImageMetadataProvider(IImageMetadataProvider imageMetadataProvider)
        {
            _imageMetadataProvider = imageMetadataProvider;
        }

        internal void SetAnalyticsProvider(IAnalyticsProvider analyticsProvider)
        {
            _analyticsProvider = analyticsProvider;
        }

        internal void SetOperationLogsManager(OperationLogsManager operationLogsManager)
        {
            _operationLogsManager = operationLogsManager;
        }

        internal void SetBarcodeGenerator(BarcodeGeneratorWrapper barcodeGeneratorWrapper)
        {
            _barcodeGeneratorWrapper = barcodeGeneratorWrapper;
        }

        /// <summary>
        /// Must run before SetDefaultLanguage for the language code to be converted.
        /// </summary>
        internal void SetCultureConverter(ICultureConverter cultureConverter)
        {
            _cultureConverter = cultureConverter;
        }

        /// <summary>
        /// Setting the field to null after Dispose stops a second call from disposing the same
        /// instance again.
        /// </summary>
        internal void DisposeBackgroundSynchronization()
        {
            if (_backgroundSynchronization != null)
            {
                _backgroundSynchronization.Dispose();
                _backgroundSynchronization = null;
            }
        }

        /// <summary>
        /// The events in this group are raised synchronously on the caller's thread, unlike
        /// SyncWarningStatusChanged and ExternalCalendarFailed, which are posted to the UI context.
        /// </summary>
        internal void RaiseOnDirMonitoringSuccessfulEvent(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            OnDirMonitoringSuccessful(eventArgs);
        }

        internal void RaiseOnDirMonitoringFailedEvent(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            OnDirMonitoringFailed(eventArgs);
        }

        internal void RaiseOnIssuePackageUploadedEvent(UploadPackageEventArgs eventArgs)
        {
            OnIssuePackageUploaded(eventArgs);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. It first marks the scenes as Processed,
        /// then removes either the answer or its uploaded images, and only then raises the internal
        /// event, so subscribers see storage already updated.
        /// </summary>
        internal async void RaiseOnAllSceneForSceneTypeSent(AllSceneForSceneTypeSentEventArgs eventArgs)
        {
            await ChangeScenesUploadStatusAsync(eventArgs);
            await RemoveUnusedAnswerAndScenesAsync(eventArgs);

            OnAllSceneForSceneTypeSent(eventArgs);
        }

        internal void OnBackgroundSyncProcessingDataFinished()
        {
            BackgroundSyncProcessingDataFinished?.Invoke(this, EventArgs.Empty);
        }

        internal void OnBackgroundSyncProcessingDataStarted()
        {
            BackgroundSyncProcessingDataStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// In offline authentication mode the failure notification is dropped, while success and
        /// progress events are still raised.
        /// </summary>
        internal void OnBackgroundSyncFailed(SynchronizationResult synchronizationResult)
        {
            if (IsAuthenticationOfflineMode)
            {
                return;
            }

            BackgroundSyncFailed?.Invoke(this, new BackgroundSyncFailedEventArgs(synchronizationResult));
        }

        internal void OnBackgroundSyncMissingUser()
        {
            BackgroundSyncMissingUser?.Invoke(this, EventArgs.Empty);
        }

        internal void OnBackgroundSyncPackageUploaded(BackgroundSyncUploadPackageEventArgs e)
        {
            BackgroundSyncPackageUploaded?.Invoke(this, e);
        }

        internal void OnBackgroundSyncPackageDownloaded()
        {
            BackgroundSyncPackageDownloaded?.Invoke(this, EventArgs.Empty);
        }

        internal void OnBackgroundSyncUploadingPackageFailed(BackgroundSyncUploadPackageEventArgs e)
        {
            if (IsAuthenticationOfflineMode)
            {
                return;
            }

            BackgroundSyncUploadingPackageFailed?.Invoke(this, e);
        }

        /// <summary>
        /// The handler list is copied before the check, so the posted lambda invokes the
        /// subscribers present at this moment, and it does so in the UI context rather than on the
        /// calling thread.
        /// </summary>
        internal void OnSyncWarningStatusChanged()
        {
            var eventHandler = SyncWarningStatusChanged;
            if (eventHandler == null)
            {
                return;
            }

            PostInUiContext(() => eventHandler(this, EventArgs.Empty));
        }

        internal void RaiseOnCustomerModificationProcessedEvent(CustomerModificationProcessedEventArgs eventArgs)
        {
            OnCustomerModificationProcessed(eventArgs);
        }

        /// <summary>
        /// The old settings object is unsubscribed before it is replaced, so only the newest
        /// instance forwards ExternalCalendarsFailed. Each failure is posted to the UI context
        /// before ExternalCalendarFailed is raised.
        /// </summary>
        internal void SetExternalCalendarSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            if (_externalCalendarSettings != null)
            {
                _externalCalendarSettings.ExternalCalendarsFailed -= HandleOnExternalCalendarFailed;
            }
            _externalCalendarSettings = new ExternalCalendarSettings(applicationSettingsFactory);
            _externalCalendarSettings.ExternalCalendarsFailed += HandleOnExternalCalendarFailed;
        }

        internal void SetExperimentalSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _experimentalSettings = new ExperimentalSettings(applicationSettingsFactory);
        }

        /// <summary>
        /// Entering offline mode also marks the first offline start, and leaving offline mode
        /// clears both flags.
        /// </summary>
        internal void SetIsAuthenticationOfflineMode(bool isAuthenticationOfflineMode)
        {
            _isAuthenticationOfflineMode = isAuthenticationOfflineMode;
            _isFirstOfflineStart = isAuthenticationOfflineMode;
        }

        internal void SetStitchDirManager(IStitchDirManager stitchDirManager)
        {
            _stitchDirManager = stitchDirManager;
        }

        /// <summary>
        /// The configuration is fully initialized before it is stored here and handed to the
        /// business layer.
        /// </summary>
        internal async Task InitOneCodebaseModulesConfigurationAsync()
        {
            var oneCodebaseModulesConfiguration = new Core.OneCodebaseModulesConfiguration();
            await oneCodebaseModulesConfiguration.InitAsync();
            InitOneCodeBaseModulesConfiguration(oneCodebaseModulesConfiguration);
        }

        /// <summary>
        /// Stores the configuration and passes the same object to the business-layer singleton, so
        /// both layers hold one instance.
        /// </summary>
        internal void InitOneCodeBaseModulesConfiguration(IOneCodebaseModulesConfiguration oneCodebaseModulesConfiguration)
        {
            _oneCodebaseModulesConfiguration = oneCodebaseModulesConfiguration;
            BusinessLayer.Infrastructure.OneCodebaseModulesConfiguration.Instance.Init(_oneCodebaseModulesConfiguration);
        }

        /// <summary>
        /// Writes the flag as "True" or "False", and stores nothing when settings have not been
        /// created yet. Clearing the flag also resets the once-only marker, so a later "True" is
        /// reported again by IsAnotherUserSynchronized.
        /// </summary>
        internal void SetIsAnotherUserSynchronized(bool value)
        {
            _applicationSettings?.SetSettingAsString(IsAnotherUserSynchronizedSetting, value.ToString());
            if (!value)
            {
                _wasCallIsAnotherUserSynchronizedWithTrueResult = false;
            }
        }

        /// <summary>
        /// The repository read runs through CustomTaskScheduler, and the scale is then available
        /// through StoreRatingScale.
        /// </summary>
        private async Task SetStoreRatingScaleAsync()
        {
            var configurationRepository = new StoreRatingGlobalConfigurationRepository();
            await CustomTaskScheduler.Schedule(() =>
            {
                _storeRatingScale = configurationRepository.GetStoreRatingScale();
            });
        }

        /// <summary>
        /// When the answer activity is closed, the whole answer is removed. Otherwise only uploaded
        /// scene images are removed, and only for a submitted answer.
        /// </summary>
        private async Task RemoveUnusedAnswerAndScenesAsync(
            AllSceneForSceneTypeSentEventArgs eventArgs)
        {
            if (eventArgs.IsAnswerActivityClosed)
            {
                await RemoveAnswerAsync(eventArgs.MonitoringAnsId);
            }
            else
            {
                RemoveUploadedSceneImagesIfAnswerSubmitted(eventArgs);
            }
        }

        /// <summary>
        /// Marks the scenes of this answer and scene type as Processed in the digital merchandizing
        /// storage.
        /// </summary>
        private static async Task ChangeScenesUploadStatusAsync(AllSceneForSceneTypeSentEventArgs eventArgs)
        {
            await DigitalMerchandizingDataStorage.Instance.ChangeScenesUloadStatusAwait(
                eventArgs.MonitoringAnsId,
                eventArgs.SceneTypeId, MonitoringSceneStatus.Processed);
        }

        private async Task RemoveAnswerAsync(int answerId)
        {
            await DigitalMerchandizingDataStorage.Instance.RemoveAnswerAsync(answerId);
        }

        /// <summary>
        /// Removes only images whose upload status is Completed, leaving images that have not
        /// finished uploading.
        /// </summary>
        private static void RemoveUploadedSceneImagesIfAnswerSubmitted(AllSceneForSceneTypeSentEventArgs eventArgs)
        {
            if (!eventArgs.IsAnswerSubmitted)
            {
                return;
            }

            DigitalMerchandizingDataStorage.Instance.RemoveSceneImagesForAnswerWithStatusAsync(eventArgs.MonitoringAnsId, UploadStatus.Completed);
        }

        private void OnDirMonitoringSuccessful(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            DirMonitoringSuccessful?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Skipped in offline authentication mode, like the background sync failure events.
        /// </summary>
        private void OnDirMonitoringFailed(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            if (IsAuthenticationOfflineMode)
            {
                return;
            }
            DirMonitoringFailed?.Invoke(this, eventArgs);
        }

        private void OnIssuePackageUploaded(UploadPackageEventArgs eventArgs)
        {
            IssuePackageUploaded?.Invoke(this, eventArgs);
        }

        private void OnAllSceneForSceneTypeSent(AllSceneForSceneTypeSentEventArgs e)
        {
            AllSceneForSceneTypeSent?.Invoke(this, e);
        }

        private void OnCustomerModificationProcessed(CustomerModificationProcessedEventArgs e)
        {
            CustomerModificationProcessed?.Invoke(this, e);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member, which for a property getter is the
        /// property name, for example "Logger".
        /// </summary>
        private void ThrowArgumentNullException([CallerMemberName] string property = null)
        {
            throw new ArgumentNullException(property);
        }

        /// <summary>
        /// A null user gives null settings, after which the WeekSettings getter throws.
        /// </summary>
        private async Task SetWeekSettings(User user)
        {
            WeekSettings settings;
            if (user != null)
            {
                var firstWeekDayAsync = await user.Configuration.GetFirstWeekDayAsync();
                var weekendDaysAsync = await user.Configuration.GetWeekendDaysAsync();
                settings = new WeekSettings(firstWeekDayAsync, weekendDaysAsync);
            }
            else
            {
                settings = null;
            }

            _weekSettings = settings;
        }

        /// <summary>
        /// Both mode helpers go through Instance.CurrentUser and throw when no user is set.
        /// </summary>
        private static async Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync()
        {
            return await Instance.CurrentUser.Configuration.GetBackgroundSynchronizationModeAsync();
        }

        private static async Task<CustomerModificationSynchronizationMode> GetCustomerModificationSynchronizationModeAsync()
        {
            return await Instance.CurrentUser.Configuration.GetCustomerModificationSynchronizationModeAsync();
        }

        /// <summary>
        /// Runs on whatever thread the settings object raises on, so the public event is moved to
        /// the UI context.
        /// </summary>
        private void HandleOnExternalCalendarFailed(object sender, EventArgs e)
        {
            PostInUiContext(OnExternalCalendarFailed);
        }

        private void OnExternalCalendarFailed()
        {
            ExternalCalendarFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both permissions are awaited before being combined with |, so the result is true when
        /// either one is granted.
        /// </summary>
        private async Task<bool> HasPermissionToCreateOrEditCustomerAsync()
        {
            var hasPermissionToCreateCustomer = await Instance.CurrentUser.Permissions.HasPermissionToCreateCustomerAsync();
            var hasPermissionToEditCustomer = await Instance.CurrentUser.Permissions.HasPermissionToEditCustomerAsync();

            return hasPermissionToCreateCustomer | hasPermissionToEditCustomer;
        }

        /// <summary>
        /// The configuration flag is read through CustomTaskScheduler and copied into the captured
        /// local before it is returned.
        /// </summary>
        private async Task<bool> GetIsDeployManagementEnabledAsync()
        {
            var result = false;
            var user = CurrentUser;

            await CustomTaskScheduler.Schedule(() => result = user.BlUser.Configuration.IsDeployManagementEnabled);
            return result;
        }

        /// <summary>
        /// Stops the application layer first. It then deletes, in this order, the database file,
        /// the working folder's subfolders and the images and documents folder, and finally signs
        /// out so the authentication token is dropped.
        /// </summary>
        internal async Task ClearAllUserDataAsync()
        {
            await ApplicationLayerState.StopAsync();
            await RemoveDatabaseAsync();
            await RemoveWorkingFolderAsync();
            await RemoveImagesAndDocumentsAsync();
            await RemoveAuthenticationTokenAsync();
        }

        /// <summary>
        /// Looks the file up by DatabaseName in the shared data folder. A missing file is left
        /// alone, and a blank DatabaseName throws.
        /// </summary>
        private async Task RemoveDatabaseAsync()
        {
            var fileInfo = await _sharedDataFolder.TryGetFileAsync(Instance.DatabaseName);
            if (fileInfo != null)
            {
                await fileInfo.DeleteAsync();
            }
        }

        /// <summary>
        /// Deletes the folder itself, not just its contents, and does nothing when the folder was
        /// never set.
        /// </summary>
        private async Task RemoveImagesAndDocumentsAsync()
        {
            if (_imagesAndDocumentsFolder != null)
            {
                await _imagesAndDocumentsFolder.DeleteAsync();
            }
        }

        /// <summary>
        /// Starts deleting every subfolder at once and waits for all of them. Files directly inside
        /// the working folder, and the folder itself, remain.
        /// </summary>
        private async Task RemoveWorkingFolderAsync()
        {
            if (_workingFolder != null)
            {
                var folders = await _workingFolder.GetFoldersAsync();
                var tasksToCompleteList = new List<Task>();
                foreach (var folder in folders)
                {
                    tasksToCompleteList.Add(folder.DeleteAsync());
                }

                await Task.WhenAll(tasksToCompleteList);
            }
        }

        /// <summary>
        /// Looks for GlobalCfg.xml in the GlobalCfg subfolder of the config folder and deletes it
        /// when present.
        /// </summary>
        private async Task RemoveGlobalConfigAsync()
        {
            var configGlobalFolder = await _configFolder.TryGetFolderAsync("GlobalCfg");
            var globalCfgXml = await configGlobalFolder.TryGetFileAsync("GlobalCfg.xml");
            if (globalCfgXml != null)
            {
                await globalCfgXml.DeleteAsync();
            }
        }

        /// <summary>
        /// A new AuthenticationManager signs the session out, which drops the stored
        /// authentication.
        /// </summary>
        private async static Task RemoveAuthenticationTokenAsync()
        {
            var sessionManager = new AuthenticationManager();
            await sessionManager.SignOutAsync();
        }

        /// <summary>
        /// Waits for the timeout, then offers "no update" to the completion source, and logs the
        /// notice only when this call actually set the result. With timeoutInSeconds 10 the delay
        /// is 10000 ms. Cancelling the token ends the wait with an exception that the empty catch
        /// absorbs, which is how a finished check stops the timer.
        /// </summary>
        private async void SetApplicationUpdateCheckResultWhenTimeoutFinished(TaskCompletionSource<ApplicationUpdateCheckResult> completionSource, int timeoutInSeconds, CancellationTokenSource cancellationToken)
        {
            var notInstalledResult = new ApplicationUpdateCheckResult(new UpdateCheckResult
            {
                IsUpdateAvailable = false
            });

            try
            {
                await Task.Delay(timeoutInSeconds * 1000, cancellationToken.Token);
                if (completionSource.TrySetResult(notInstalledResult))
                {
                    await Instance.Logger.LogNoticeAsync("CheckForApplicationUpdates timeout finished.");
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Non-Windows platforms, and Windows with deploy management disabled, return "no update"
        /// without contacting a server. With deploy management on, the server is asked only when
        /// the network is up and the last successful check is outside the cache window. In every
        /// other case, including a check that throws, the last stored answer is read back from
        /// settings.
        /// </summary>
        private async void CheckForApplicationUpdates(TaskCompletionSource<ApplicationUpdateCheckResult> taskCompletionSource, CancellationTokenSource timeoutCancellationToken)
        {
            var result = new ApplicationUpdateCheckResult(new UpdateCheckResult {IsUpdateAvailable = false});

            if (PlatformType == PlatformType.Win)
            {
                var isDeployManagementEnabled = await GetIsDeployManagementEnabledAsync();
                var isNetworkAvailable = false;
                using (var connectivity = NetworkConnectivityFactory.Create())
                {
                    isNetworkAvailable = connectivity.GetIsNetworkAvailable();
                }

                Exception exception = null;
                if (isDeployManagementEnabled)
                {
                    // Example: a last success at 10:00 and a current time of 10:12 give 12
                    // minutes, which is within 15, so the stored answer is used. At 10:16 the
                    // server is asked again.
                    var useCachedValue = _lastCheckForUpdates.HasValue && DateTime.Now.Subtract(_lastCheckForUpdates.Value).TotalMinutes <= CheckForUpdatesCacheInMinutes;
                    if (isNetworkAvailable && !useCachedValue)
                    {
                        var manager = new UpdateManager(NetworkClientFactory);
                        var installationResultStorage = new InstallationResultStorage(ConfigFolder, PlatformType);
                        var token = await Instance.TokenStorage.GetTokenAsync();
                        try
                        {
                            var savedResult = await installationResultStorage.GetLastSavedInstalledPackageAsync();
                            // Each installed package is acknowledged once. Its name is compared
                            // case-insensitively with the last acknowledged name and saved after
                            // acknowledging, so later checks skip it. When no name has been
                            // stored, the comparison is false and the package is acknowledged.
                            if (savedResult != null)
                            {
                                var lastAcknowledgeInstalledPackage = GetLastAcknowledgeInstalledPackage();
                                if (!savedResult.InstalledPackageFileName.Equals(lastAcknowledgeInstalledPackage, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await manager.AcknowledgeLastInstallationAsync(savedResult, token.SessionId);
                                    
                                    SaveLastAcknowledgeInstalledPackage(savedResult.InstalledPackageFileName);
                                }
                            }

                            var checkResult = await manager.CheckForUpdatesAsync(token.SessionId);

                            // Both values are stored as strings so that a later check can fall
                            // back to them.
                            _applicationSettings.SetSettingAsString(LastUpdateCheckIsUpdateAvailableSetting, checkResult.IsUpdateAvailable.ToString());
                            _applicationSettings.SetSettingAsString(LastUpdateCheckDeadlineSetting, checkResult.DeadlineDate.ToString());

                            result = new ApplicationUpdateCheckResult(checkResult);
                            // Only a successful server check restarts the cache window; a failure
                            // leaves it unchanged, so the next call tries the server again.
                            _lastCheckForUpdates = DateTime.Now;
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }
                    }

                    // Entered when the check threw, when the network was down, or when the cached
                    // answer applies.
                    if ((exception != null || !isNetworkAvailable) | useCachedValue)
                    {
                        var info = exception != null ? exception.ToString() : "Internet unavailable";
                        await Instance.Logger.LogErrorAsync("Check for updates failed (will read last result from appsettings), exception = {0}", info);

                        var lastUpdateCheckIsUpdateAvailable = _applicationSettings.GetSettingAsString(LastUpdateCheckIsUpdateAvailableSetting);
                        var lastUpdateCheckDeadline = _applicationSettings.GetSettingAsString(LastUpdateCheckDeadlineSetting);
                        // A missing or unparsable IsUpdateAvailable leaves the result at "no
                        // update", while an unparsable deadline only drops DeadlineDate.
                        if (bool.TryParse(lastUpdateCheckIsUpdateAvailable, out var isUpdateAvailable))
                        {
                            UpdateCheckResult checkResult;
                            if (DateTime.TryParse(lastUpdateCheckDeadline, out var deadlineDate))
                            {
                                checkResult = new UpdateCheckResult
                                {
                                    DeadlineDate = deadlineDate,
                                    IsUpdateAvailable = isUpdateAvailable
                                };
                            }
                            else
                            {
                                checkResult = new UpdateCheckResult
                                {
                                    IsUpdateAvailable = isUpdateAvailable
                                };
                            }
                            await Instance.Logger.LogNoticeAsync("Last update check result parsed from settings = IsUpdateAvailable: {0}, DeadlineDate: {1}", checkResult.IsUpdateAvailable, checkResult.DeadlineDate);

                            result = new ApplicationUpdateCheckResult(checkResult);
                        }
                    }
                }
            }

            // The timer is cancelled before the result is set. If the timer has already fired,
            // TrySetResult returns false and its "no update" stands.
            timeoutCancellationToken.Cancel();
            taskCompletionSource.TrySetResult(result);
        }

        /// <summary>
        /// Initing is set before the first await, so calls made during initialization do not start
        /// it again; forceInitialization bypasses this check. Only the Windows order screen mode
        /// raises the three events, awaiting each in turn, and only then is Inited set. For other
        /// modes Initing stays true and Inited stays false, so later calls do nothing unless
        /// forced.
        /// </summary>
        internal async Task XamarinFormsInitializationIfNeededAsync(bool forceInitialization = false)
        {
            if (!_xamarinFormsInitialization.Initing || forceInitialization)
            {
                _xamarinFormsInitialization.Initing = true;
                if (await CurrentUser.Configuration.GetOrderScreenModeAsync() == OrderScreenMode.Windows)
                {
                    await RaiseXamarinFormsInitializationStartedAsync();
                    await RaiseXamarinFormsInitializingAsync();
                    await RaiseXamarinFormsInitializationFinishedAsync();
                    _xamarinFormsInitialization.Inited = true;
                }
            }        
        }

        /// <summary>
        /// Returns the stored flag and clears it, so only the first call after entering offline
        /// mode sees true.
        /// </summary>
        internal bool IsFirstOfflineStart()
        {
            var result = _isFirstOfflineStart;
            _isFirstOfflineStart = false;

            return result;
        }

        /// <summary>
        /// On Android only, sets the SQLite busy timeout to 10000 ms, so a statement blocked by a
        /// lock keeps retrying for up to 10 seconds before it fails as busy. The query result is
        /// disposed at once.
        /// </summary>
        internal void SetBusyTimeout(Database database)
        {
            if (IsAndroidPlatform)
            {
                using (database.ExecuteQuery(@"PRAGMA busy_timeout = 10000"))
                {
                }
            }
        }

        internal bool ExitsCurrentUser()
        {
            return _currentUser != null;
        }

        /// <summary>
        /// Raises the event only when it has subscribers, and awaits the returned task before the
        /// caller moves on to the next stage.
        /// </summary>
        private async Task RaiseXamarinFormsInitializationStartedAsync()
        {
            if (XamarinFormsInitializationStarted != null)
            {
                await XamarinFormsInitializationStarted.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task RaiseXamarinFormsInitializationFinishedAsync()
        {
            if (XamarinFormsInitializationFinished != null)
            {
                await XamarinFormsInitializationFinished.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task RaiseXamarinFormsInitializingAsync()
        {
            if (XamarinFormsInitializing != null)
            {
                await XamarinFormsInitializing.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Throws InvalidDataException for any value other than the six handled here.
        /// </summary>
        private string PlatformTypeToString(PlatformType platformType)
        {
            switch (platformType)
            {
                case PlatformType.iPhone:
                    return iPhonePlatformType;
                case PlatformType.iPad:
                    return iPadPlatformType;
                case PlatformType.Win:
                    return WinPlatformType;
                case PlatformType.Net:
                    return NetPlatformType;
                case PlatformType.AndroidPhone:
                    return AndroidPhonePlatformType;
                case PlatformType.AndroidTablet:
                    return AndroidTabletPlatformType;
                default:
                    throw new InvalidDataException($"Invalid platform type :{platformType}");
            }
        }

        /// <summary>
        /// Returns false when settings are missing, when the key is absent, or when the text does
        /// not parse as a bool.
        /// </summary>
        private bool GetBoolSetting(string key)
        {
            bool result = false;
            if (_applicationSettings != null && bool.TryParse(_applicationSettings.GetSettingAsString(key), out bool boolResult))
            {
                result = boolResult;
            }

            return result;
        }

        /// <summary>
        /// Does nothing when settings have not been created yet.
        /// </summary>
        private void SaveLastAcknowledgeInstalledPackage(string savedResultInstalledPackageFileName)
        {
            _applicationSettings?.SetSettingAsString(LastAcknowledgedInstalledPackageSetting, savedResultInstalledPackageFileName);
        }

        /// <summary>
        /// Returns null when settings have not been created, which makes any saved package count as
        /// not yet acknowledged.
        /// </summary>
        private string GetLastAcknowledgeInstalledPackage()
        {
            string result = null;
            if (_applicationSettings != null)
            {
                result = _applicationSettings.GetSettingAsString(LastAcknowledgedInstalledPackageSetting);
            }

            return result;
        }
    }
}
