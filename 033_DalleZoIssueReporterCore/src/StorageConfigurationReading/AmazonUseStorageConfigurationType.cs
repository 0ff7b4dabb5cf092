/*
 * Amazon upload path: sends the whole package stream in one call through the Amazon storage
 * client. It then posts an empty body to the backend's upload-finished notice URL and checks the
 * response status. Exceptions propagate to UploadPackageFromPackageFolder, which logs them, so
 * success is returned only after both steps complete.
 */
namespace DalleZo.IssueReporter.Core.StorageConfigurationReading
{
	using System;
	using System.Threading.Tasks;
	using DalleZo.IssueReporter.Contract;
	using DalleZo.Core.Interfaces.NetworkCommunication;
	using System.IO;
	using DalleZo.IssueReporter.Core.StorageServices;

	class AmazonUseStorageConfigurationType :
		StorageConfigurationType
	{
		internal override StorageType StorageType
		{
			get
			{
				return StorageType.Amazon;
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
			using (var client = networkClientFactory.Create(clientCertificate, storageServiceData.ServerCredential))
			{
				client.AddSessionIdToRequestHeader(storageServiceData.UserSessionId.ToString());
				using (var amazonStorageClient =
					storageClientFactory.CreateAmazonStorageClient(storageConnectionData))
				{
					// Sent in a single call, with no size limit or splitting, unlike the Azure
					// path.
					await amazonStorageClient.UploadAsync(packageContext).ConfigureAwait(false);
					using (var comfirmationHttpResponseMessage = await client.PostAsync(CreatePostUploadFinishedNoticeToBackendUrl(storageServiceData), new
																NetworkClientStreamContent(new MemoryStream())).ConfigureAwait(false))
					{
						comfirmationHttpResponseMessage.EnsureSuccessStatusCode();
					}
				}
			}

			return await Task.FromResult(new IssueReporterRequestResult
			{
				IsSuccessful = true
			}).ConfigureAwait(false);
		}
	}
}
