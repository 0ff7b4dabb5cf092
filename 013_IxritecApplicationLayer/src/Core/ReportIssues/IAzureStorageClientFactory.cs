/*
 * Creates an Azure storage client for issue reporting from the given storage connection data.
 */
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    internal interface IAzureStorageClientFactory
    {
        IAzureStorageClient Create(StorageConnectionData storageConnectionData);
    }
}
