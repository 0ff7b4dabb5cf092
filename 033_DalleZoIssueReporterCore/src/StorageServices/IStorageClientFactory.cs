/*
 * Builds an Azure or an Amazon upload client, each from the same kind of connection data.
 */
namespace DalleZo.IssueReporter.Core.StorageServices
{
	using DalleZo.IssueReporter.Contract;

	public interface IStorageClientFactory
	{
		IAzureStorageClient CreateAzureStorageClient(StorageConnectionData storageConnectionData);

		IAmazonStorageClient CreateAmazonStorageClient(StorageConnectionData storageConnectionData);
	}
}
