/*
 * Creates a new AzureStorageClient per call. Block ids live inside the client, so one instance
 * must carry a blob's block uploads through to their commit.
 */
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

// ReSharper disable once CheckNamespace
namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal class AzureStorageClientFactory : IAzureStorageClientFactory
    {
        public IAzureStorageClient Create(StorageConnectionData storageConnectionData)
        {
            return new AzureStorageClient(storageConnectionData);
        }
    }
}
