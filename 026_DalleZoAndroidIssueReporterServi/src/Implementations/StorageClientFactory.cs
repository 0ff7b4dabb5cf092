/*
 * Creates the Azure or Amazon storage client for the given connection data; each call returns a
 * new client, which the caller must dispose.
 */
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    public class StorageClientFactory : IStorageClientFactory
    {
        public IAzureStorageClient CreateAzureStorageClient(StorageConnectionData storageConnectionData)
        {
            return new AzureStorageClient(storageConnectionData);
        }

        public IAmazonStorageClient CreateAmazonStorageClient(StorageConnectionData storageConnectionData)
        {
            return new AmazonStorageClient(storageConnectionData);
        }
    }
}
