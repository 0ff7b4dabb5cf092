/*
 * Builds, sizes and uploads diagnostic archives by gathering files and folders from the shared
 * application session context and handing them to an issue reporter. A package is created in a
 * fixed order: the lazily built reporter is obtained, a PackageData describing files, folders,
 * platform, package identifier and user login is assembled, the archive is written, temporary
 * database copies are deleted, and for Full and Extended packages the main database is
 * re-encrypted under a new key. One static semaphore lets only one package creation run at a time.
 * Uploads use the session token and server address, and packages not yet uploaded are retried
 * whenever the network status changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.ReportIssues.Wrappers;
using DalleZo.Core.Interfaces.Database;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Core;
using DalleZo.IssueReporter.Core.Packages;
using DalleZo.IssueReporter.Core.StorageServices;
using DalleZo.Core.Implementations.Logging;
using System;
using Ixritec.ApplicationLayer.Core.Sync;

namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    /// <summary>
    /// Process-wide singleton; its constructor is private, so callers go through Instance, and Init
    /// must run again through InitAfterAlStart when the session context it reads from is replaced.
    /// </summary>
    public class IssueReporterService
    {
        private const string IssueReporterWorkingFolderName = "IssueReporter";
        private const string PackageFullIdentifier = "full";
        private const string PackageExtendedIdentifier = "extended";
        private const string PackageNormalIdentifier = "normal";

        private const string AndroidPhonePlatform = "androidPhone";
        private const string AndroidTabletPlatform = "androidTablet";
        private const string iOSPlatform = "iOS";
        private const string NetPlatform = "net";
        private const string WinPlatform = "win";

        /// <summary>
        /// Created on first access to Instance and reused by every later call.
        /// </summary>
        private static IssueReporterService _instance;

        private IssueReporter _issueReporter;
        private INetworkConnectivity _networkConnectivity;
        /// <summary>
        /// Static, with a single permit, so no two package creations overlap, even across
        /// instances.
        /// </summary>
        private static SemaphoreSlim _createPackageSemaphoreSlim = new SemaphoreSlim(1);
        private SynchronizationRepository _synchronizationRepository;

        private IssueReporterService()
        {
            Init();
        }

        public static IssueReporterService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IssueReporterService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Raised with this service as sender each time the wrapped reporter reports a finished
        /// upload.
        /// </summary>
        internal event EventHandler<UploadPackageEventArgs> Uploaded;

        /// <summary>
        /// Returns the archive together with the PackageData it was built from.
        /// </summary>
        public async Task<IssuePackage> CreateIssuePackageAsync(IssueReporterPackageType packageType)
        {
            try
            {
                // The finally block releases the permit even when any later step throws, so a
                // failed creation does not block the next one.
                await _createPackageSemaphoreSlim.WaitAsync();
                var issueReporter = await CreateIssueReporter();
                var packageData = await PrepareDataForIssuePackage(packageType);
                var archiveFile = await issueReporter.CreatePackageAsync(packageData);
                // Must come after the archive is written, because the archive is built from the
                // temporary database copies this step removes.
                await DeleteTemporaryFilesAsync();
                // Only Full and Extended packages contain database files, so only they are
                // followed by a key change.
                if (packageType != IssueReporterPackageType.Normal)
                    await ReencryptDatabaseIfNeededAsync();
                return new IssuePackage(packageData, archiveFile);
            }
            finally
            {
                _createPackageSemaphoreSlim.Release();
            }

        }

        /// <summary>
        /// Estimates size from the same file and folder selection as a real package.
        /// </summary>
        public async Task<long> GetEstimatedSizeOfPackageAsync(IssueReporterPackageType packageType)
        {
            // Passing false adds the live database files directly instead of making backup copies,
            // so nothing is written to the working folder and nothing needs deleting afterwards.
            PackageData packageData = await PrepareDataForIssuePackage(packageType, false);
            return await packageData.CalculatePackageSizeAsync();
        }


        /// <summary>
        /// Sends an already created archive; allowMobileConnection is passed through to the storage
        /// service data.
        /// </summary>
        public async Task UploadPackageAsync(IssuePackage package, bool allowMobileConnection)
        {
            IssueReporter issueReporter = await CreateIssueReporter();
            // The session id of the current token identifies the user session to the storage
            // service, and the base URL comes from the session context.
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            var serverBasePath = ApplicationSessionContext.Instance.ServerBasePath;
            var storageServiceData = new StorageServiceData
            {
                UserSessionId = token.SessionId,
                BaseUrl = serverBasePath,
                ClientCertificateAlias = null,
                ServerCredential = null,
                AllowMobileConnection = allowMobileConnection
            };
            // Only the archive file is uploaded; the PackageData in the package is not sent.
            await issueReporter.UploadPackageAsync(storageServiceData, package.ArchivFile);
        }

        /// <summary>
        /// Fire-and-forget: the method is async void, so callers cannot await it or observe its
        /// exceptions.
        /// </summary>
        internal async void UploadNotUploadedPackages()
        {
            var issueReporter = await CreateIssueReporter();
            await issueReporter.UploadNotUploadedPackagesAsync();
        }

        /// <summary>
        /// Re-runs the same reset the constructor does, so the reporter and connectivity
        /// subscription are rebuilt from the current session context.
        /// </summary>
        internal void InitAfterAlStart()
        {
            Init();
        }

        /// <summary>
        /// Builds the reporter once and caches it in _issueReporter until Init clears it; every
        /// public path goes through here.
        /// </summary>
        private async Task<IssueReporter> CreateIssueReporter()
        {
            if (_issueReporter == null)
            {
                var alWoringFolder = ApplicationSessionContext.Instance.WorkingFolder;
                // Reuses the reporter subfolder of the working folder, or creates it when it is
                // missing.
                var issueReporterWorkingFolder = await alWoringFolder.TryGetFolderAsync(IssueReporterWorkingFolderName)
                                                 ?? await alWoringFolder.CreateFolderAsync(IssueReporterWorkingFolderName);
                _issueReporter = new IssueReporter
                    (issueReporterWorkingFolder,
                    new StorageClientFactory(),
                    ApplicationSessionContext.Instance.NetworkClientFactory,
                    new IssueReporterAesEncryption(ApplicationSessionContext.Instance.AesEncryption),
                    ApplicationSessionContext.Instance.NetworkConnectivityFactory,
                    ApplicationSessionContext.Instance.ClientCertificateFactory,
                    ApplicationSessionContext.Instance.Logger);
                // Forwards the reporter's upload notifications; Init removes this handler before
                // it drops the reporter, so a discarded reporter stops raising events here.
                _issueReporter.Uploaded += IssueReporterHandleOnUploaded;
            }
            return _issueReporter;
        }

        /// <summary>
        /// Rebroadcasts the reporter's event so subscribers see this service as the sender.
        /// </summary>
        private void IssueReporterHandleOnUploaded(object sender, UploadPackageEventArgs e)
        {
            OnUploaded(e);
        }

        /// <summary>
        /// Collects what goes into an archive for the given package type; useBackupDatabase chooses
        /// between fresh backup copies of the databases and the live files.
        /// </summary>
        private async Task<PackageData> PrepareDataForIssuePackage(IssueReporterPackageType packageType, bool useBackupDatabase=true)
        {
            string identifier = "";
            string userLogin = GetUserLogin();
            string platform = ToPlatformTypeParameterValue(ApplicationSessionContext.Instance.PlatformType);
            var files = new List<IFile>();
            var folders = new List<IFolder>();
            // The key is read once and used only when backing up the main database.
            var encryptionKey = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();
            if (encryptionKey == null)
            {
                // A null key becomes empty so that the whitespace check in AddDatabaseAsync skips
                // keying and an unencrypted database can still be copied.
                encryptionKey = string.Empty;                          //make possible to backup unencrypted database
            }

            // Full adds both databases and the images and documents folder, Extended adds only the
            // databases, and Normal adds none of them; a value outside these cases leaves the
            // identifier empty.
            switch (packageType)
            {
                case IssueReporterPackageType.Full:
                    identifier = PackageFullIdentifier;
                    await AddDatabaseAsync(files, useBackupDatabase, encryptionKey);
                    await AddAlDatabaseAsync(files, useBackupDatabase);
                    AddImagesAndDocumentsFolder(folders);
                    break;
                case IssueReporterPackageType.Extended:
                    identifier = PackageExtendedIdentifier;
                    await AddDatabaseAsync(files, useBackupDatabase, encryptionKey);
                    await AddAlDatabaseAsync(files, useBackupDatabase);
                    break;
                case IssueReporterPackageType.Normal:
                    identifier = PackageNormalIdentifier;
                    break;
            }

            // Every package type gets crash logs, the config file, the sync log folder and the
            // blob sync log folder; for Extended this gives two database files plus logs and
            // config, and two log folders.
            await AddCrashLogsAsync(files);
            await AddConfigFile(files);
            AddSyncLogFolder(folders);

            await AddBlobSyncLogFolderAsync(folders);

            var packageData = new PackageData
            {
                Files = files,
                Folders = folders,
                Platform = platform,
                Identifier = identifier,
                UserLoginName = userLogin
            };
            return packageData;
        }

        /// <summary>
        /// Prefers the login of the session's current user.
        /// </summary>
        private static string GetUserLogin()
        {
            try
            {
                return ApplicationSessionContext.Instance.CurrentUser.LoginName;
            }
            catch (ArgumentNullException)
            {
                // Falls back to a stored login when reading the current user throws
                // ArgumentNullException.
                return CurrentUserLogin.GetLogin();
            }
            
        }

        /// <summary>
        /// Adds the main database, or nothing if its file is not found in the database folder.
        /// </summary>
        private async Task AddDatabaseAsync(List<IFile> files, bool addDatabaseFromBackup, string key)
        {
            IFolder databaseFolder = ApplicationSessionContext.Instance.DatabaseFolder;
            var database = await databaseFolder.TryGetFileAsync(ApplicationSessionContext.Instance.DatabaseName);
            if (database != null)
            {
                // A backup copy is taken instead of the live file, and it is written into the
                // reporter working folder under the same file name.
                if (addDatabaseFromBackup)
                {
                    var alWoringFolder = ApplicationSessionContext.Instance.WorkingFolder;
                    var issueReporterWorkingFolder = await alWoringFolder.TryGetFolderAsync(IssueReporterWorkingFolderName)
                                                     ?? await alWoringFolder.CreateFolderAsync(IssueReporterWorkingFolderName);

                    // Both connections are disposed before the copy is looked up, so the backup is
                    // finished when the file is added.
                    using (IDbConnection alDbConnection = ApplicationSessionContext.Instance.ConnectionFactory.Create(Path.Combine(databaseFolder.Path, ApplicationSessionContext.Instance.DatabaseName)))
                    using (IDbConnection issueReporterDbConnection = ApplicationSessionContext.Instance.ConnectionFactory.Create(Path.Combine(issueReporterWorkingFolder.Path, ApplicationSessionContext.Instance.DatabaseName)))
                    {
                        alDbConnection.Open();
                        // Only the source connection is keyed; the destination connection is
                        // opened without a key.
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            alDbConnection.Key(key);
                        }
                        issueReporterDbConnection.Open();
                        // Copies the whole main schema from the live database into the temporary
                        // file.
                        alDbConnection.Backup(issueReporterDbConnection, "main", "main", -1);
                    }
                    // The copy stays in the working folder until DeleteTemporaryFilesAsync removes
                    // it once the archive exists.
                    var tmpDatabase = await issueReporterWorkingFolder.GetFileAsync(ApplicationSessionContext.Instance.DatabaseName);
                    files.Add(tmpDatabase);
                }
                else
                {
                    // Without a backup the live file itself is referenced.
                    files.Add(database);
                }
            }
        }

        /// <summary>
        /// Same flow as AddDatabaseAsync for the second database, except that no key is applied to
        /// the source connection.
        /// </summary>
        private async Task AddAlDatabaseAsync(List<IFile> files, bool addDatabaseFromBackup)
        {
            IFolder databaseFolder = ApplicationSessionContext.Instance.DatabaseFolder;
            var database = await databaseFolder.TryGetFileAsync(ApplicationSessionContext.Instance.AlDatabaseName);
            if (database != null)
            {
                if (addDatabaseFromBackup)
                {
                    var alWoringFolder = ApplicationSessionContext.Instance.WorkingFolder;
                    var issueReporterWorkingFolder = await alWoringFolder.TryGetFolderAsync(IssueReporterWorkingFolderName)
                                                     ?? await alWoringFolder.CreateFolderAsync(IssueReporterWorkingFolderName);

                    using (IDbConnection alDbConnection = ApplicationSessionContext.Instance.ConnectionFactory.Create(Path.Combine(databaseFolder.Path, ApplicationSessionContext.Instance.AlDatabaseName)))
                    using (IDbConnection issueReporterDbConnection = ApplicationSessionContext.Instance.ConnectionFactory.Create(Path.Combine(issueReporterWorkingFolder.Path, ApplicationSessionContext.Instance.AlDatabaseName)))
                    {
                        alDbConnection.Open();
                        issueReporterDbConnection.Open();
                        alDbConnection.Backup(issueReporterDbConnection, "main", "main", -1);
                    }
                    var tmpDatabase = await issueReporterWorkingFolder.GetFileAsync(ApplicationSessionContext.Instance.AlDatabaseName);
                    files.Add(tmpDatabase);
                }
                else
                {
                    files.Add(database);
                }
            }
        }

        /// <summary>
        /// Deletes the backup copies of both databases by name if they exist; a missing folder or
        /// file is simply skipped.
        /// </summary>
        private async Task DeleteTemporaryFilesAsync()
        {
            var issueReporterWorkingFolder = await ApplicationSessionContext.Instance.WorkingFolder.TryGetFolderAsync(IssueReporterWorkingFolderName);
            if (issueReporterWorkingFolder != null)
            {
                var tmpDatabase = await issueReporterWorkingFolder.TryGetFileAsync(ApplicationSessionContext.Instance.DatabaseName);
                if (tmpDatabase != null)
                {
                    await tmpDatabase.DeleteAsync();
                }
                var tmpAlDatabase = await issueReporterWorkingFolder.TryGetFileAsync(ApplicationSessionContext.Instance.AlDatabaseName);
                if (tmpAlDatabase != null)
                {
                    await tmpAlDatabase.DeleteAsync();
                }
            }
        }

        /// <summary>
        /// Adds every log file the logger returns.
        /// </summary>
        private async Task AddCrashLogsAsync(List<IFile> files)
        {
            IEnumerable<IFile> logFiles = await ApplicationSessionContext.Instance.Logger.GetLogsAsync();
            foreach (IFile logFile in logFiles)
            {
                files.Add(logFile);
            }
        }

        /// <summary>
        /// The folder is added only when the synchronization engine returns one.
        /// </summary>
        private void AddSyncLogFolder(List<IFolder> folders)
        {
            var syncLogFolder = ApplicationSessionContext.Instance.SynchronizationEngine.GetLogFolder();
            if (syncLogFolder != null)
            {
                folders.Add(syncLogFolder);
            }
        }

        /// <summary>
        /// A blob synchronization object is built only to locate its log folder, which is skipped
        /// when null.
        /// </summary>
        private async Task AddBlobSyncLogFolderAsync(List<IFolder> folders)
        {
            var blobSynchronization = CreateBlobSynchronization();
            var logFolder = await blobSynchronization.GetLogFolderAsync();
            if (logFolder != null)
            {
                folders.Add(logFolder);
            }
        }

        /// <summary>
        /// Looks for GlobalCfg.xml inside the GlobalCfg subfolder; if either is missing, no config
        /// file is added.
        /// </summary>
        private async Task AddConfigFile(List<IFile> files)
        {
            var cfgFolder = await ApplicationSessionContext.Instance.ConfigFolder.TryGetFolderAsync("GlobalCfg");
            if (cfgFolder == null)
            {
                return;
            }
            var cfgFile = await cfgFolder.TryGetFileAsync("GlobalCfg.xml");
            if (cfgFile != null)
            {
                files.Add(cfgFile);
            }
        }

        /// <summary>
        /// Used only by Full packages; skipped when the session has no such folder.
        /// </summary>
        private void AddImagesAndDocumentsFolder(List<IFolder> folders)
        {
            var imagesAndDocumentsFolder = ApplicationSessionContext.Instance.ImagesAndDocumentsFolder; 
            if (imagesAndDocumentsFolder != null)
            {
                folders.Add(imagesAndDocumentsFolder);
            }
        }

        /// <summary>
        /// Each network status change starts an upload of packages not yet sent; as an async void
        /// handler its failures are not returned to the event source.
        /// </summary>
        private async void NetworkConnectivityHandleOnNetworkStatusChanged(object sender, EventArgs e)
        {
            var issueReporter = await CreateIssueReporter();
            await issueReporter.UploadNotUploadedPackagesAsync();
        }

        /// <summary>
        /// Copying the delegate to a local before the null check means a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        private void OnUploaded(UploadPackageEventArgs e)
        {
            EventHandler<UploadPackageEventArgs> handler = Uploaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Resets per-session state: drops the cached reporter so the next CreateIssueReporter
        /// rebuilds it, moves the network subscription to a fresh connectivity object, and replaces
        /// the synchronization repository.
        /// </summary>
        private void Init()
        {
            // Unsubscribing first stops a discarded reporter from still raising Uploaded through
            // this service.
            if (_issueReporter != null)
            {
                _issueReporter.Uploaded -= IssueReporterHandleOnUploaded;
                _issueReporter = null;
            }
            // Removing the handler from the old connectivity object before subscribing to a new
            // one keeps a status change from starting more than one upload.
            if (_networkConnectivity != null)
            {
                _networkConnectivity.NetworkStatusChanged -= NetworkConnectivityHandleOnNetworkStatusChanged;
            }
            INetworkConnectivityFactory networkConnectivityFactory = ApplicationSessionContext.Instance.NetworkConnectivityFactory;
            _networkConnectivity = networkConnectivityFactory.Create();
            _networkConnectivity.NetworkStatusChanged += NetworkConnectivityHandleOnNetworkStatusChanged;
            _synchronizationRepository = new SynchronizationRepository();
        }

        /// <summary>
        /// Maps the session platform to the text stored in the package's Platform field.
        /// </summary>
        private string ToPlatformTypeParameterValue(PlatformType platformType)
        {
            string text = null;
            switch (platformType)
            {
                case PlatformType.AndroidPhone:
                    text = AndroidPhonePlatform;
                    break;
                case PlatformType.AndroidTablet:
                    text = AndroidTabletPlatform;
                    break;
                case PlatformType.Net:
                    text = NetPlatform;
                    break;
                // iPad and iPhone both map to the same iOS value.
                case PlatformType.iPad:
                case PlatformType.iPhone:
                    text = iOSPlatform;
                    break;
                case PlatformType.Win:
                    text = WinPlatform;
                    break;
            }
            // A platform value not listed above returns null.
            return text;
        }

        /// <summary>
        /// The trailing constructor argument is passed as null.
        /// </summary>
        private static DalleZo.BlobSynchronization.Core.BlobSynchronization CreateBlobSynchronization()
        {
            var dbConnectionFactory = ApplicationSessionContext.Instance.ConnectionFactory;
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            var blobStorageUrlProvider = new DalleZo.BlobSynchronization.Core.BlobStorageUrlProvider(networkClientFactory);
            var blobStorageService = new DalleZo.BlobSynchronization.Core.BlobStorageService(networkClientFactory);
            var folder = ApplicationSessionContext.Instance.WorkingFolder;
            return new DalleZo.BlobSynchronization.Core.BlobSynchronization(dbConnectionFactory, blobStorageUrlProvider, blobStorageService, folder, null);
        }

        /// <summary>
        /// Stops the application layer, moves the main database to a freshly generated key when it
        /// currently has one, and then starts the layer again.
        /// </summary>
        private async Task ReencryptDatabaseIfNeededAsync()
        {
            // The application layer is stopped before the key is read, and stays stopped until the
            // rekey is done.
            await _synchronizationRepository.StopApplicationLayerAsync();
            var connectionFactory = ApplicationSessionContext.Instance.ConnectionFactory;
            var connectionString = Path.Combine(ApplicationSessionContext.Instance.DatabaseFolder.Path, ApplicationSessionContext.Instance.DatabaseName);
            var dbKeyProvider = ApplicationSessionContext.Instance.DbKeyProvider;

            var actualKey = await dbKeyProvider.GetActualKeyAsync();

            // With no current key the database is left as it is, and only the restart runs.
            if (!string.IsNullOrEmpty(actualKey))
            {
                var newKey = dbKeyProvider.GenerateNewKey();
                var isSetNewKey = false;
                var isRekeyed = false;
                try
                {
                    // The new key is stored in the provider before the database is rekeyed; if
                    // storing fails, the database keeps its old key and only a log entry is
                    // written.
                    isSetNewKey = await dbKeyProvider.SetNewKeyAsync(newKey);
                    if (isSetNewKey)
                        await Task.Run(() =>
                        {
                            using (var connection = connectionFactory.Create(connectionString))
                            {
                                connection.Open();
                                if (!string.IsNullOrWhiteSpace(actualKey))
                                    connection.Key(actualKey);
                                // Runs on a background thread; isRekeyed is set only after Rekey
                                // returns.
                                connection.Rekey(newKey);
                                isRekeyed = true;
                            }
                        });
                    else
                        await ApplicationSessionContext.Instance.Logger.LogInfoAsync($"ReencryptDatabaseIfNeededAsync Key was not set, continue with database encrypted by old key.");
                }
                catch (Exception e)
                {
                    await ApplicationSessionContext.Instance.Logger.LogInfoAsync($"ReencryptDatabaseIfNeededAsync error: {e}");
                    // If the provider already holds the new key but the rekey did not complete,
                    // the old key is stored back so the provider matches the database again; an
                    // error during that restore is only logged.
                    if (isSetNewKey && !isRekeyed)
                    {
                        try
                        {
                            await dbKeyProvider.SetNewKeyAsync(actualKey);
                        }
                        catch (Exception restoreError)
                        {
                            await ApplicationSessionContext.Instance.Logger.LogInfoAsync($"ReencryptDatabaseIfNeededAsync restore key error: {restoreError}");
                        }
                    }
                }
            }
            // Runs after success, a skipped rekey or a handled failure, so the application layer
            // is started again in all of these cases.
            await _synchronizationRepository.StartApplicationLayerAsync(true, false);
        }
    }
}
