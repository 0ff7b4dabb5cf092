/*
 * Implements IStorageClientFactory by handing each request to the Azure or Amazon factory held by
 * the ApplicationSessionContext singleton.
 */
using DalleZo.IssueReporter.Core.StorageServices;
using DalleZo.IssueReporter.Contract;

namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal class StorageClientFactory : IStorageClientFactory
    {
        /// <summary>
        /// The connection data is forwarded unchanged, and the session context's factory builds the
        /// client.
        /// </summary>
        public IAzureStorageClient CreateAzureStorageClient(StorageConnectionData storageConnectionData)
        {
            return ApplicationSessionContext.Instance.AzureStorageClientFactory.Create(storageConnectionData);
        }

        public IAmazonStorageClient CreateAmazonStorageClient(StorageConnectionData storageConnectionData)
        {
            return ApplicationSessionContext.Instance.AmazonStorageClientFactory.Create(storageConnectionData);
        }
    }
}
