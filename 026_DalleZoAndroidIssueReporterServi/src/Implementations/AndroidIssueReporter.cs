/*
 * Exposes an issue-reporting service to Android callers as a lazily created singleton that must
 * get Init before any other call. Init builds the core IssueReporter once, with the service's
 * working folder, factories, encryption and the shared logger. Callers pass XML documents, which
 * are parsed into PackageData or StorageServiceData before being handed to the core reporter.
 * Package creation and each upload the core reporter raises through its Uploaded event are
 * announced to other components as explicit broadcasts carrying the file path and size, or the
 * creation time and file name.
 */
using Android.Content;
using Android.Net;
using Android.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.IssueReporter.Core;
using DalleZo.IssueReporter.Core.Packages;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    public class AndroidIssueReporter
    {
        /// <summary>
        /// Used both in Init and in UploadPackageAsync to get the service environment, so both
        /// resolve their working folder from the same service name.
        /// </summary>
        internal const string ServiceName = "IssueReporter";
        private const string PackageNormalIdentifier = "normal";
        private IssueReporter.Core.IssueReporter _issueReporter;
        private ExplicitBroadcastSender _explicitBroadcastSender;
        private bool _isInit;
        private Context _context;
        /// <summary>
        /// Created on first read of Instance and then reused for the life of the process.
        /// </summary>
        private static AndroidIssueReporter _instance;
        private AndroidIssueReporter() { }

        public static AndroidIssueReporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidIssueReporter();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The _isInit guard makes repeat calls no-ops, so Uploaded is subscribed only once and
        /// each upload yields a single broadcast. The other public methods use _issueReporter and
        /// _explicitBroadcastSender, so Init has to run before them.
        /// </summary>
        public void Init(Context context)
        {
            if (_isInit == false)
            {
                _isInit = true;
                // Keeps the application context rather than the passed one, so the static
                // singleton does not hold on to a shorter-lived caller context.
                _context = context.ApplicationContext;
                _explicitBroadcastSender = new ExplicitBroadcastSender(_context);
                var androidEnvironment = new AndroidServicesEnvironment(ServiceName, LogLevel.Error);
                var workingFolder = androidEnvironment.GetWorkingFolder();
                var connectivity = new AndroidNetworkConnectivityFactory();
                var storageClientFactory = new StorageClientFactory();
                _issueReporter = new IssueReporter.Core.IssueReporter(
                    workingFolder,
                    storageClientFactory,
                    new AndroidNetworkClientFactory(),
                    new AesEncryption(),
                    connectivity,
                    new AndroidClientCertificateFactory(_context),
                    IssueReporterService.Logger.Logger);
                _issueReporter.Uploaded += HandleOnPackageUploaded;
            }
        }

        /// <summary>
        /// Returns the package's containing path and its file name. For a Path of "/w/p/pkg.zip"
        /// and a Name of "pkg.zip", LastIndexOf finds 5, so the result is ("/w/p/", "pkg.zip").
        /// </summary>
        public async Task<Tuple<string, string>> CreatePackageAsync(string uploadPackageDataXml)
        {
            Android.Util.Log.Debug("Zalnovan RE Enterprise AndroidServices", "started CreatePackageAsync");
            var packageData = ParsePackageDataXml(uploadPackageDataXml);
            var packageFile = await _issueReporter.CreatePackageAsync(packageData).ConfigureAwait(false);
            // The created broadcast goes out before the tuple is returned, so listeners may see it
            // before the awaiting caller resumes.
            SendPackageCreatedBroadcast(packageFile, packageFile.Size);
            Android.Util.Log.Debug("Zalnovan RE Enterprise AndroidServices", "ended CreatePackageAsync");
            return new Tuple<string, string>(packageFile.Path.Substring(0,
                packageFile.Path.LastIndexOf(packageFile.Name)), packageFile.Name);
        }

        /// <summary>
        /// Reopens an existing package by folder and archive name under the working folder and
        /// uploads it with the settings parsed from the XML. Completion is reported through the
        /// Uploaded event handler, not here.
        /// </summary>
        public async Task UploadPackageAsync(string uploadPackageDataXml, string packageFolderName, string archiveFileName)
        {
            Android.Util.Log.Debug("Zalnovan RE Enterprise AndroidServices", "started UploadPackageAsync");
            var storageServiceData = ParseStorageServiceDataXml(uploadPackageDataXml);
            var packageFolder = await new AndroidServicesEnvironment(ServiceName, LogLevel.Error).GetWorkingFolder()
                .CreateFolderAsync(packageFolderName).ConfigureAwait(false);
            var packageFile = await packageFolder.GetFileAsync(archiveFileName).ConfigureAwait(false);
            await _issueReporter.UploadPackageAsync(storageServiceData, packageFile).ConfigureAwait(false);
            Android.Util.Log.Debug("Zalnovan RE Enterprise AndroidServices", "ended UploadPackageAsync");
        }

        /// <summary>
        /// Retries packages that earlier uploads did not complete; each success raises Uploaded and
        /// so sends its own broadcast.
        /// </summary>
        public async Task UploadNotUploadedPackagesAsync()
        {
            await _issueReporter.UploadNotUploadedPackagesAsync();
        }

        private void HandleOnPackageUploaded(object sender, UploadPackageEventArgs e)
        {
            SendPackageUploadedBroadcast(e);
        }

        private void SendPackageCreatedBroadcast(IFile packageFile, long packageSize)
        {
            // Extras are PackageFilePath, the full path from the AndroidFile, and PackageFileSize
            // in the units of IFile.Size.
            Intent broadcast = new Intent("dalleZo.androidIssueReporterService.packageCreated");
            broadcast.PutExtra("PackageFilePath", GetFilePath(packageFile));
            broadcast.PutExtra("PackageFileSize", packageSize);
            _explicitBroadcastSender.Send(broadcast);
        }

        private void SendPackageUploadedBroadcast(UploadPackageEventArgs uploadPackageEventArgs)
        {
            Intent broadcast = new Intent("dalleZo.androidIssueReporterService.packageUploaded");
            // Converts the creation time to UTC and then to whole milliseconds since the Unix
            // epoch, so a time 1.5 seconds after the epoch is sent as 1500.
            long unixDate = Convert.ToInt64(uploadPackageEventArgs.PackageCreateDateTime.ToUniversalTime()
                .Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            broadcast.PutExtra("PackageCreateDateTime", unixDate);
            broadcast.PutExtra("PackageFileName", uploadPackageEventArgs.PackageFileName);
            _explicitBroadcastSender.Send(broadcast);
        }

        /// <summary>
        /// Yields null when the element cannot be found or its text is not a valid long. For
        /// example, "1048576" gives 1048576 and "10MB" gives null.
        /// </summary>
        private long? TryGetPackageSizeLimit(IXmlDocument xmlDocument)
        {
            long? result = null;
            var packageSizeLimitNode = TryGetXmlNode(xmlDocument, "/UploadPackageData/PackageSizeLimit");
            if (packageSizeLimitNode != null)
            {
                long longResult;
                if (long.TryParse(packageSizeLimitNode.InnerText, out longResult))
                {
                    result = longResult;
                }
            }
            return result;
        }

        /// <summary>
        /// UserSessionId, BaseUrl and AllowMobileConnection are read directly. A missing element or
        /// a bad value there makes the call fail: Guid.Parse and bool.Parse throw on malformed
        /// text. The certificate alias, size limit and credentials are optional.
        /// </summary>
        private StorageServiceData ParseStorageServiceDataXml(string uploadPackageDataXml)
        {
            IXmlDocument xml = new XmlDocumentFactory().Create(uploadPackageDataXml);
            var storageServiceData = new StorageServiceData();
            storageServiceData.UserSessionId = Guid.Parse(xml.SelectSingleNode("/UploadPackageData/UserSessionId").InnerText);
            storageServiceData.BaseUrl = xml.SelectSingleNode("/UploadPackageData/BaseUrl").InnerText;
            var clientCertificateAliasXmlNodeElement = TryGetXmlNode(xml, "/UploadPackageData/ClientCertificateAlias");
            if (clientCertificateAliasXmlNodeElement != null)
            {
                storageServiceData.ClientCertificateAlias = clientCertificateAliasXmlNodeElement.InnerText;
            }
            storageServiceData.PackageSizeLimit = TryGetPackageSizeLimit(xml);
            storageServiceData.ServerCredential = CreateServerCredential(xml);
            storageServiceData.AllowMobileConnection = bool.Parse(xml.SelectSingleNode("/UploadPackageData/AllowMobileConnection").InnerText);
            return storageServiceData;
        }

        /// <summary>
        /// The element paths here are relative, unlike the absolute paths used for storage data.
        /// Identifier, Platform and UserLoginName are read without TryGetXmlNode, so a failed
        /// lookup propagates to CreatePackageAsync.
        /// </summary>
        private PackageData ParsePackageDataXml(string packageDataXml)
        {
            IXmlDocument xml = new XmlDocumentFactory().Create(packageDataXml);
            return new PackageData
            {
                Files = FilePathsToFiles(xml.SelectNodes("UploadPackageData/Files/File")),
                Folders = FolderPathsToFolders(xml.SelectNodes("UploadPackageData/Folders/Folder")),
                Identifier = xml.SelectSingleNode("UploadPackageData/Identifier").InnerText,
                Platform = xml.SelectSingleNode("UploadPackageData/Platform").InnerText,
                UserLoginName = xml.SelectSingleNode("UploadPackageData/UserLoginName").InnerText,
            };
        }

        /// <summary>
        /// Each File element's text is taken as a path. Zero matching elements give an empty list,
        /// not null.
        /// </summary>
        private IEnumerable<IFile> FilePathsToFiles(IXmlNodeList filePahNodeList)
        {
            var files = new List<IFile>();
            foreach (IXmlNodeElement filePathNode in filePahNodeList)
            {
                files.Add(new AndroidFile(filePathNode.InnerText));
            }
            return files;
        }
        private IEnumerable<IFolder> FolderPathsToFolders(IXmlNodeList folderPathNodeList)
        {
            var folders = new List<IFolder>();
            foreach (IXmlNodeElement folderPathNode in folderPathNodeList)
            {
                folders.Add(new AndroidFolder(folderPathNode.InnerText));
            }
            return folders;
        }

        /// <summary>
        /// Builds a credential when either the user name or the password is non-empty, leaving the
        /// other as found. Only when both are absent or empty does it return null. For example, a
        /// user name of "u" with no password element gives UserName "u" and Password null.
        /// </summary>
        private ServerCredential CreateServerCredential(IXmlDocument xmlDocument)
        {
            ServerCredential serverCredential = null;
            string serverCredentialUserName = null;
            string serverCredentialPassword = null;
            var serverCredentialUserNameNode = TryGetXmlNode(xmlDocument, "/UploadPackageData/ServerCredentialUserName");
            if (serverCredentialUserNameNode != null)
            {
                serverCredentialUserName = serverCredentialUserNameNode.InnerText;
            }
            var serverCredentialPasswordNode = TryGetXmlNode(xmlDocument, "/UploadPackageData/ServerCredentialPassword");
            if (serverCredentialPasswordNode != null)
            {
                serverCredentialPassword = serverCredentialPasswordNode.InnerText;
            }
            if (string.IsNullOrEmpty(serverCredentialUserName) == false || string.IsNullOrEmpty(serverCredentialPassword) == false)
            {
                serverCredential = new ServerCredential { UserName = serverCredentialUserName, Password = serverCredentialPassword };
            }
            return serverCredential;
        }

        private string GetFilePath(IFile file)
        {
            // Assumes the file is an AndroidFile, as produced by this service's Android IO types;
            // any other IFile implementation throws InvalidCastException.
            return ((AndroidFile)file).Path;
        }

        /// <summary>
        /// Turns an XmlDocumentException from the lookup into null, so callers only need a null
        /// check for optional elements.
        /// </summary>
        private IXmlNodeElement TryGetXmlNode(IXmlDocument document, string path)
        {
            try
            {
                return document.SelectSingleNode(path);
            }
            catch (XmlDocumentException)
            {
                return null;
            }
        }
    }
}
