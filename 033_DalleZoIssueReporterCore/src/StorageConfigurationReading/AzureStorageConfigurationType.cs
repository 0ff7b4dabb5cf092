/*
 * Azure upload path: sends the decrypted package in one call when it fits the size limit, and
 * otherwise as a series of blocks followed by a commit. Afterwards it posts an empty body to the
 * backend's upload-finished notice URL and checks the status. Exceptions propagate, so success is
 * returned only after the notice request completes.
 */
namespace DalleZo.IssueReporter.Core.StorageConfigurationReading
{
	using System;
	using System.Threading.Tasks;
	using DalleZo.IssueReporter.Contract;
	using DalleZo.Core.Interfaces.NetworkCommunication;
	using System.IO;
	using DalleZo.IssueReporter.Core.StorageServices;

	class AzureStorageConfigurationType : StorageConfigurationType
	{
		/// <summary>
		/// Used when the settings carry no PackageSizeLimit.
		/// </summary>
		private const long DefaultAzureServiceLimit = 10485760L; //10*1024*1024

		internal override StorageType StorageType
		{
			get
			{
				return StorageType.Azure;
			}
		}

		internal override async Task<IssueReporterRequestResult> UploadPackageAsync(
			StorageConnectionData storageConnectionData,
			StorageServiceData storageServiceData,
			ClientCertificate clientCertificate,
			Stream packageContext,
			string packageName,
			IStorageClientFactory storageClientFactory,
			INetworkClientFactory networkClientFactory)
		{
			var maxPackageSize = storageServiceData.PackageSizeLimit.HasValue ?
				storageServiceData.PackageSizeLimit.Value :
				DefaultAzureServiceLimit;
			// Block count, rounded up: a 25 MiB package with the 10 MiB default gives 2.5, so 3
			// blocks.
			var numberOfPackages = Math.Ceiling((decimal)packageContext.Length / (decimal)maxPackageSize);

			using (var client = networkClientFactory.Create(clientCertificate, storageServiceData.ServerCredential))
			{
				client.AddSessionIdToRequestHeader(storageServiceData.UserSessionId.ToString());
				using (var azureStorageClient =
					storageClientFactory.CreateAzureStorageClient(storageConnectionData))
				{
					// A package at or below the limit, including one of exactly 10 MiB under the
					// default, goes up in one call.
					if (packageContext.Length <= maxPackageSize)
					{
						await azureStorageClient.UploadAsync(packageContext).ConfigureAwait(false);
					}
					else
					{
						for (var i = 1; i <= numberOfPackages; i++)
						{
							using (var subStream = new SubStream(packageContext, 0, maxPackageSize))
							{
								await azureStorageClient.UploadBlockAsync(subStream).ConfigureAwait(false);
							}
						}

						// The commit runs only after the block loop has finished.
						await azureStorageClient.CommitBlocksAsync().ConfigureAwait(false);

					}
				}
				using (var comfirmationHttpResponseMessage = await client.PostAsync(CreatePostUploadFinishedNoticeToBackendUrl(storageServiceData), new
						NetworkClientStreamContent(new MemoryStream())).ConfigureAwait(false))
				{
					comfirmationHttpResponseMessage.EnsureSuccessStatusCode();
				}
			}

			return await Task.FromResult(new IssueReporterRequestResult
			{
				IsSuccessful = true
			}).ConfigureAwait(false);
		}
	}
}
