/*
 * Builds a new AmazonStorageClient on each call, so each client holds its own lazily created
 * network client until it is disposed.
 */
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

// ReSharper disable once CheckNamespace
namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal class AmazonStorageClientFactory : IAmazonStorageClientFactory
    {
        public IAmazonStorageClient Create(StorageConnectionData storageConnectionData)
        {
            return new AmazonStorageClient(storageConnectionData);
        }
    }
}
