/*
 * Builds issue-report packages from files and folders, queues them with their upload settings, and
 * sends them to cloud storage. CreatePackageAsync writes a password-protected zip into the
 * Packages folder. UploadPackageAsync moves that zip into Upload, saves the encrypted settings
 * beside it as a .dat with the same base name, and then uploads. A pending package is such a
 * .zip/.dat pair in Upload, deleted only after a successful upload, so
 * UploadNotUploadedPackagesAsync can retry leftovers later. Three static semaphores, shared by
 * every instance, serialize packaging and moves, retry batches and single uploads.
 */
namespace DalleZo.IssueReporter.Core
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Ionic.Zip;
	using DalleZo.IssueReporter.Contract;
	using DalleZo.IssueReporter.Core.Packages;
	using DalleZo.IssueReporter.Core.StorageConfigurationReading;
	using DalleZo.IssueReporter.Core.StorageServices;
	using DalleZo.Core.Implementations.Logging;
	using DalleZo.Core.Interfaces.IO;
	using DalleZo.Core.Interfaces.NetworkCommunication;

	public class IssueReporter
	{
		/// <summary>
		/// Password for the outer zip layer and, together with Salt, the key input for the
		/// encrypted .dat settings files; reading either back needs the same values.
		/// </summary>
		private const string Pwd = "<ARCHIVE_PASSWORD>";
		private const string Salt = "<ENCRYPTION_SALT>";
		/// <summary>
		/// Extension of every archive; GetUniqueNameAsync puts it on each name it builds.
		/// </summary>
		private const string ArchiveFileExtension = ".zip";

		private readonly IFolder _workingFolder;
		private readonly IStorageClientFactory _storageClientFactory;
		private readonly INetworkClientFactory _networkClientFactory;
		private readonly IAesEncryption _aesEncryption;
		private readonly INetworkConnectivityFactory _networkConnectivityFactory;
		private readonly IClientCertificateFactory _clientCertificateFactory;
		private readonly Logger _loger;

		/// <summary>
		/// These semaphores are static and created once, so all instances share the same locks.
		/// </summary>
		private static readonly SemaphoreSlim _createPackageSemaphoreSlim = new SemaphoreSlim(1);
		/// <summary>
		/// Held around each single upload in UploadPackageFromPackageFolder, always taken inside
		/// the batch lock below.
		/// </summary>
		private static readonly SemaphoreSlim _uploadPackageSemaphoreSlim = new SemaphoreSlim(1);
		/// <summary>
		/// Held for a whole retry batch and by UploadPackageAsync while it uploads, so the two
		/// never upload at once; both take it before _uploadPackageSemaphoreSlim, which keeps one
		/// lock order.
		/// </summary>
		private static readonly SemaphoreSlim _uploadNotUploadedPackageSemaphoreSlim = new SemaphoreSlim(1);

		public IssueReporter(
			IFolder workingFolder,
			IStorageClientFactory storageClientFactory,
			INetworkClientFactory networkClientFactory,
			IAesEncryption aesEncryption,
			INetworkConnectivityFactory networkConnectivityFactory,
			IClientCertificateFactory clientCertificateFactory,
			Logger loger)
		{
			this._workingFolder = workingFolder;
			this._storageClientFactory = storageClientFactory;
			this._networkClientFactory = networkClientFactory;
			this._aesEncryption = aesEncryption;
			this._networkConnectivityFactory = networkConnectivityFactory;
			this._clientCertificateFactory = clientCertificateFactory;
			this._loger = loger;
		}

		public event EventHandler<PackageCreatedEventArgs> PackageCreated;

		public event EventHandler<UploadPackageEventArgs> Uploaded;

		/// <summary>
		/// Returns the finished zip in the Packages folder, or null if any step throws, so callers
		/// must check for null. The logger stays paused for the whole run and is resumed in
		/// finally, even on failure. PackageCreated is not raised here; it is raised when
		/// UploadPackageAsync moves the file.
		/// </summary>
		public async Task<IFile> CreatePackageAsync(PackageData packageData)
		{
			IFile packageFile;
			try
			{
				await _createPackageSemaphoreSlim.WaitAsync().ConfigureAwait(false);
				await _loger.LogDebugAsync($"Loger pause").ConfigureAwait(false);
				_loger.Pause();
				await _loger.LogDebugAsync($"Loger paused").ConfigureAwait(false);

				// Clears leftovers from earlier runs: RemoveTempFolder creates Temp if it is
				// missing and then deletes it, and the next call recreates it empty.
				await RemoveTempFolder().ConfigureAwait(false);
				var tempFolder = await GetTempFolderAsync().ConfigureAwait(false);

				var archiveFileName = packageData.CreatePackageName() + ArchiveFileExtension;
				// create temporary archive file
				var tmpArchiveFile = await tempFolder
						.CreateFileAsync(archiveFileName, true)
						.ConfigureAwait(false);

				var packageFolder = await GetPackageFolderAsync().ConfigureAwait(false);

				await _loger.LogDebugAsync($"AddDataToArchiveFileAsync started").ConfigureAwait(false);

				await AddDataToArchiveFileAsync(packageData, tmpArchiveFile).ConfigureAwait(false);
				await _loger.LogDebugAsync($"AddDataToArchiveFileAsync finish").ConfigureAwait(false);

				// Unique within Packages: report.zip becomes report_1.zip when report.zip already
				// exists there.
				var uniqueArchiveFileName = await GetUniqueNameAsync(packageFolder, archiveFileName).ConfigureAwait(false);

				// The archive is built in Temp and only then copied, so it reaches Packages after
				// it is fully written.
				await tmpArchiveFile.CopyAsync(packageFolder, uniqueArchiveFileName, true).ConfigureAwait(false);
				await tmpArchiveFile.DeleteAsync().ConfigureAwait(false);

				packageFile = await packageFolder.GetFileAsync(uniqueArchiveFileName).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				var _ = ex;
				await _loger.LogDebugAsync($"AddDataToArchiveFileAsync finish").ConfigureAwait(false);
				packageFile = null;
			}
			finally
			{
				await _loger.LogDebugAsync($"Loger Continue start").ConfigureAwait(false);
				await _loger.Continue();
				await _loger.LogDebugAsync($"Loger Continue finish").ConfigureAwait(false);

				_createPackageSemaphoreSlim.Release();
			}

			return packageFile;
		}

		/// <summary>
		/// Exceptions from the move or the settings step propagate to the caller. Upload failures
		/// are only logged, and the pair stays in Upload for UploadNotUploadedPackagesAsync.
		/// </summary>
		public async Task UploadPackageAsync(StorageServiceData storageServiceData, IFile archiveFile)
		{
			IFile movedArchiveFile;
			IFile storageServiceDataFile;
			try
			{
				// Uses the packaging lock, so a move never overlaps a package being built.
				await _createPackageSemaphoreSlim.WaitAsync().ConfigureAwait(false);

				var uploadFolder = await GetUploadFolderAsync().ConfigureAwait(false);
				var archiveFileUniqueName = await GetUniqueNameAsync(uploadFolder, archiveFile.Name).ConfigureAwait(false);

				movedArchiveFile = await MovePackageToUpladFolder(uploadFolder, archiveFile, archiveFileUniqueName).ConfigureAwait(false);

				// The settings file takes the moved archive's base name: report_1.zip pairs with
				// report_1.dat. The retry path finds it by the same rule.
				var movedArchiveFileName = Path.GetFileNameWithoutExtension(movedArchiveFile.Name) + Constants.DataFileExtension;
				storageServiceDataFile = await SaveStorageServiceData(storageServiceData, uploadFolder, movedArchiveFileName).ConfigureAwait(false);
			}
			finally
			{
				_createPackageSemaphoreSlim.Release();
			}

			try
			{
				// Waits for any running retry batch before uploading.
				await _uploadNotUploadedPackageSemaphoreSlim.WaitAsync().ConfigureAwait(false);
				await UploadPackageFromPackageFolder(movedArchiveFile, storageServiceDataFile).ConfigureAwait(false);
			}
			finally
			{
				_uploadNotUploadedPackageSemaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Retries every .zip in Upload together with its matching .dat. A failure on one package,
		/// such as a missing .dat, is logged as a warning and the loop goes on with the next.
		/// </summary>
		public async Task UploadNotUploadedPackagesAsync()
		{
			try
			{
				await _uploadNotUploadedPackageSemaphoreSlim.WaitAsync().ConfigureAwait(false);

				var uploadFolder = await GetUploadFolderAsync().ConfigureAwait(false);
				var notUploadedPackages = await uploadFolder
						.GetFilesAsync(CancellationToken.None, ArchiveFileExtension)
						.ConfigureAwait(false);

				await _loger.LogDebugAsync("Not uploaded packages count = {0}", notUploadedPackages.Length).ConfigureAwait(false);
				foreach (var notUploadedPackage in notUploadedPackages)
				{
					try
					{
						var storageServiceDataFileName = Path.GetFileNameWithoutExtension(notUploadedPackage.Name) + Constants.DataFileExtension;
						var storageServiceDataFile = await uploadFolder.GetFileAsync(storageServiceDataFileName);
						await UploadPackageFromPackageFolder(notUploadedPackage, storageServiceDataFile).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						await _loger.LogWarningAsync(ex.ToString()).ConfigureAwait(false);
					}
				}
			}
			finally
			{
				_uploadNotUploadedPackageSemaphoreSlim.Release();
			}
		}

		/// <summary>
		/// The date is parsed from the leading segment of the name; see GetCreatedDate.
		/// </summary>
		protected virtual void OnUploaded(string uploadFileName)
		{
			var eventHandler = Uploaded;
			eventHandler?.Invoke(this, new UploadPackageEventArgs(this.GetCreatedDate(uploadFileName), uploadFileName));
		}

		protected virtual void OnPackageCreated(IFile packageFile)
		{
			var eventHandler = PackageCreated;
			eventHandler?.Invoke(this, new PackageCreatedEventArgs(packageFile));
		}

		/// <summary>
		/// Uploads one .zip/.dat pair. It does nothing when no network is available, or when the
		/// connection is mobile and the settings forbid mobile data; the files then stay in Upload
		/// for a later retry. Any exception inside the upload attempt is logged as a warning and
		/// also leaves the files in place.
		/// </summary>
		private async Task UploadPackageFromPackageFolder(IFile uploadFile, IFile storageServiceDataFile)
		{
			try
			{
				await _uploadPackageSemaphoreSlim.WaitAsync().ConfigureAwait(false);

				var storageServiceData = await GetStorageServiceDataAsync(storageServiceDataFile).ConfigureAwait(false);
				using (var networkConnectivity = _networkConnectivityFactory.Create())
				{
					if (networkConnectivity.GetIsNetworkAvailable())
					{
						// With mobile data allowed any connection will do; otherwise the current
						// profile must not be a mobile one.
						if (storageServiceData.AllowMobileConnection ||
							(!storageServiceData.AllowMobileConnection && !networkConnectivity.IsMobileDataConnectionProfile))
						{
							try
							{
								ClientCertificate clientCertificate = null;
								// With no alias no certificate is loaded, and null is passed to
								// the network client and the storage type.
								if (!string.IsNullOrEmpty(storageServiceData.ClientCertificateAlias))
								{
									clientCertificate =
										this._clientCertificateFactory.CreateAsync(storageServiceData.ClientCertificateAlias)
											.Result;
								}
								await _loger.LogDebugAsync($"UploadPackageFormPackageFolder get storage connection").ConfigureAwait(false);
								// Asks the backend which storage and connection data to use for
								// this package name.
								var storageConnectionResult = await this.GetStorageConnection(storageServiceData, clientCertificate, uploadFile.Name);
								if (storageConnectionResult.IsSuccessful)
								{
									var storageConnectionData = storageConnectionResult.ConnectionData;
									// Maps the returned storage type to its
									// StorageConfigurationType, whose UploadPackageAsync performs
									// the transfer.
									var storageType = StorageConfigurationType.Get(storageConnectionData.StorageType);
									await _loger.LogDebugAsync("UploadPackageFormPackageFolder storage type = {0}", storageConnectionData.StorageType.ToString()).ConfigureAwait(false);
									IssueReporterRequestResult result;
									using (var zip = new ZipFile(uploadFile.Path))
									{
										// The outer archive holds a single entry, the inner zip
										// written by AddDataToArchiveFileAsync. Opening it with
										// Pwd gives the decrypted inner zip, and that is what gets
										// uploaded.
										var entry = zip.Entries.FirstOrDefault();
										using (var packageStream = entry.OpenReader(Pwd))
										{
											using (var stream = new SubStream(packageStream, 0, packageStream.Length))
											{
												result = await storageType
													.UploadPackageAsync(
														storageConnectionData,
														storageServiceData,
														clientCertificate,
														stream,
														uploadFile.Name,
														_storageClientFactory,
														_networkClientFactory)
													.ConfigureAwait(false);
											}
										}
									}

									await _loger.LogDebugAsync("UploadPackageAsync result is successful = {0}", result.IsSuccessful).ConfigureAwait(false);

									// Only a successful result deletes both files and raises
									// Uploaded; otherwise the pair stays for a retry.
									if (result.IsSuccessful)
									{
										await uploadFile.DeleteAsync().ConfigureAwait(false);
										await storageServiceDataFile.DeleteAsync().ConfigureAwait(false);
										this.OnUploaded(uploadFile.Name);
									}
								}
								else
								{
									// A failed lookup only logs whether any connection data came
									// back; nothing is uploaded or deleted.
									var containsData = storageConnectionResult.ConnectionData != null;
									await _loger.LogDebugAsync("UploadPackageFormPackageFolder storage connection contains data = {0}", containsData);
								}
							}
							catch (Exception ex)
							{
								await _loger.LogWarningAsync(ex.ToString()).ConfigureAwait(false);
							}
						}
					}
				}
			}
			finally
			{
				_uploadPackageSemaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Sends a GET for packageName with the user session id in the request header and
		/// deserializes the response body as a StorageConnectionResult data contract.
		/// </summary>
		private async Task<StorageConnectionResult> GetStorageConnection(StorageServiceData storageServiceData, ClientCertificate clientCertificate, string packageName)
		{
			using (var client = _networkClientFactory.Create(clientCertificate, storageServiceData.ServerCredential))
			{
				client.AddSessionIdToRequestHeader(storageServiceData.UserSessionId.ToString());

				using (var httpResponseMessage = await client.GetAsync(CreateGetStorageConnectionUrl(storageServiceData, packageName)).ConfigureAwait(false))
				{
					httpResponseMessage.EnsureSuccessStatusCode();

					using (var stream = await httpResponseMessage.AsStreamForReadAsync().ConfigureAwait(false))
					{
						var dataSerializer = new DataSerializer();
						return dataSerializer.Deserialize<StorageConnectionResult>(stream);
					}
				}
			}
		}

		/// <summary>
		/// Trailing slashes are trimmed before the pattern is filled: BaseUrl "X/" with package
		/// "p.zip" gives
		/// X/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc/GetStorageConnection_v2?fileName_v2=p.zip.
		/// </summary>
		private string CreateGetStorageConnectionUrl(StorageServiceData storageServiceData, string packageName)
		{
			var url = storageServiceData.BaseUrl;
			url = url.TrimEnd('/');

			return string.Format(Constants.IssueReporterServiceUrlPattern, url, $"/GetStorageConnection_v2?fileName_v2={packageName}");
		}

		/// <summary>
		/// Builds two layers at archiveFile.Path. First comes a plain zip holding each file as an
		/// entry named by the file's name and each folder's contents under the folder's name. Then
		/// an AES-256 zip with password Pwd stores that plain zip as its single root entry and is
		/// saved over the same path. UploadPackageFromPackageFolder relies on this shape.
		/// </summary>
		private async Task AddDataToArchiveFileAsync(PackageData packageData, IFile archiveFile)
		{
			using (var innerZip = new ZipFile())
			{
				foreach (var file in packageData.Files)
				{
					await _loger.LogDebugAsync("AddDataToArchiveFileAsync file path = {0}", file.Path).ConfigureAwait(false);
					innerZip.AddEntry(file.Name, await file.OpenStreamForReadAsync());
				}

				foreach (var folder in packageData.Folders)
				{
					await _loger.LogDebugAsync("AddDataToArchiveFileAsync folder path = {0}", folder.Path).ConfigureAwait(false);
					innerZip.AddDirectory(folder.Path, folder.Name);
				}

				innerZip.Save(archiveFile.Path);
			}

			using (var outerZip = new ZipFile())
			{
				outerZip.Encryption = EncryptionAlgorithm.WinZipAes256;
				outerZip.Password = Pwd;
				// An empty archive path places the inner zip at the root of the outer archive.
				outerZip.AddFile(archiveFile.Path, "");
				outerZip.Save(archiveFile.Path);
			}
		}

		/// <summary>
		/// Get-or-create: returns the Packages subfolder of the working folder and creates it on
		/// first use. The Temp and Upload helpers below work the same way.
		/// </summary>
		private async Task<IFolder> GetPackageFolderAsync()
		{
			var packageFolder = await _workingFolder.TryGetFolderAsync(Constants.PackageFolderName).ConfigureAwait(false);
			if (packageFolder == null)
			{
				packageFolder = await _workingFolder.CreateFolderAsync(Constants.PackageFolderName).ConfigureAwait(false);
			}

			return packageFolder;
		}

		private async Task<IFolder> GetTempFolderAsync()
		{
			var tempFolder = await _workingFolder.TryGetFolderAsync(Constants.TempFolderName).ConfigureAwait(false);
			if (tempFolder == null)
			{
				tempFolder = await _workingFolder.CreateFolderAsync(Constants.TempFolderName).ConfigureAwait(false);
			}

			return tempFolder;
		}

		private async Task<IFolder> GetUploadFolderAsync()
		{
			var uploadFolder = await _workingFolder.TryGetFolderAsync(Constants.UploadFolderName).ConfigureAwait(false);
			if (uploadFolder == null)
			{
				uploadFolder = await _workingFolder.CreateFolderAsync(Constants.UploadFolderName).ConfigureAwait(false);
			}

			return uploadFolder;
		}

		private async Task RemoveTempFolder()
		{
			var tempFolder = await GetTempFolderAsync().ConfigureAwait(false);
			await tempFolder.DeleteAsync();
		}

		/// <summary>
		/// Parses the text before the first underscore with the pattern yyyyMMddHHmm, the same as
		/// Constants.DateTimeFormat. A name without those 12 digits there makes ParseExact throw a
		/// FormatException.
		/// </summary>
		private DateTime GetCreatedDate(string uploadFileName)
		{
			var dateTime = uploadFileName.Split('_')[0];
			return DateTime.ParseExact(dateTime, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Moves the file by copying and then deleting it, and raises PackageCreated for the copy,
		/// so subscribers get the file at its place in the Upload queue.
		/// </summary>
		private async Task<IFile> MovePackageToUpladFolder(IFolder uploadFolder, IFile packageFile, string fileName)
		{
			await packageFile.CopyAsync(uploadFolder, fileName, true).ConfigureAwait(false);
			await packageFile.DeleteAsync();

			var file = await uploadFolder.GetFileAsync(fileName).ConfigureAwait(false);

			this.OnPackageCreated(file);

			return file;
		}

		/// <summary>
		/// Reverses SaveStorageServiceData: reads the whole file as bytes, decrypts them with Pwd
		/// and Salt into XML text, and deserializes that text.
		/// </summary>
		private async Task<StorageServiceData> GetStorageServiceDataAsync(IFile uploadDataFile)
		{
			var dataSerializer = new DataSerializer();
			byte[] encryptedData;
			string storageServiceDataText;
			
			using (var stream = await uploadDataFile.OpenStreamForReadAsync().ConfigureAwait(false))
			{
				using (var reader = new BinaryReader(stream))
				{
					encryptedData = reader.ReadBytes((int)stream.Length);
				}
			}

			storageServiceDataText = _aesEncryption.Decrypt(encryptedData, Pwd, Salt);

			return dataSerializer.Deserialize<StorageServiceData>(storageServiceDataText);
		}

		/// <summary>
		/// Serializes the settings to XML text, encrypts the text with Pwd and Salt, and writes the
		/// bytes to a new file in the Upload folder.
		/// </summary>
		private async Task<IFile> SaveStorageServiceData(StorageServiceData storageServiceData, IFolder uploadFolder, string dataFileName)
		{
			var dataSerializer = new DataSerializer();
			var uploadDataFile = await uploadFolder.CreateFileAsync(dataFileName, false).ConfigureAwait(false);

			string storageServiceDataText = dataSerializer.Serialize(storageServiceData);
			var encryptedData = _aesEncryption.Encrypt(storageServiceDataText, Pwd, Salt);
			using (var writer = new BinaryWriter(await uploadDataFile.OpenStreamForWriteAsync().ConfigureAwait(false)))
			{
				writer.Write(encryptedData);
			}

			return uploadDataFile;
		}

		/// <summary>
		/// Tries fileName's base name with .zip, then suffixes _1 to _99, and returns the first
		/// name not found in folder. If all 100 are taken it returns fileName unchanged. With a.zip
		/// and a_1.zip present, a.zip gives a_2.zip.
		/// </summary>
		private static async Task<string> GetUniqueNameAsync(IFolder folder, string fileName)
		{
			var result = default(string);
			var count = 0;
			while (result == null && count < 100)
			{
				var actualFileName = Path.GetFileNameWithoutExtension(fileName) + (count == 0 ? string.Empty : "_" + count)
					                     + ArchiveFileExtension;
				var isFileExists = (await folder.TryGetFileAsync(actualFileName).ConfigureAwait(false)) != null;
				if (!isFileExists)
				{
					result = actualFileName;
				}

				count++;
			}

			if (result == null)
			{
				result = fileName;
			}

			return result;
		}
	}
}
