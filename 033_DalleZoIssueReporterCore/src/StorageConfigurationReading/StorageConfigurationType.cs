/*
 * Base for the storage backends an issue package can be uploaded to, with one shared instance per
 * backend created once in the static constructor. Get picks the instance whose StorageType
 * matches, and each subclass supplies its own upload routine. The base also builds the URL that
 * reports a finished upload to the backend service.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.IssueReporter.Core.StorageConfigurationReading
{
    internal abstract class StorageConfigurationType
    {
        private static readonly OnPremiseStorageConfigurationType OnPremiseStorageConfigurationType;
        private static readonly AzureStorageConfigurationType AzureStorageConfigurationType;
        private static readonly AmazonUseStorageConfigurationType AmazonUseStorageConfigurationType;

        static StorageConfigurationType()
        {
            OnPremiseStorageConfigurationType = new OnPremiseStorageConfigurationType();
            AzureStorageConfigurationType = new AzureStorageConfigurationType();
            AmazonUseStorageConfigurationType = new AmazonUseStorageConfigurationType();
            // Instances are added in a fixed order, and Get returns the first match, so this order
            // decides which instance wins if two report the same StorageType.
            PossibleInstances = new List<StorageConfigurationType>();
            PossibleInstances.Add(OnPremiseStorageConfigurationType);
            PossibleInstances.Add(AzureStorageConfigurationType);
            PossibleInstances.Add(AmazonUseStorageConfigurationType);
        }

        internal static List<StorageConfigurationType> PossibleInstances { get; }

        internal static StorageConfigurationType Get(StorageType type)
        {
            // FirstOrDefault yields null when no listed instance has the requested type.
            return PossibleInstances.FirstOrDefault(x => x.StorageType == type);
        }

        protected string CreatePostUploadFinishedNoticeToBackendUrl(StorageServiceData storageServiceData)
        {
            string baseUrl = storageServiceData.BaseUrl;
            baseUrl = baseUrl.TrimEnd(new[] { '/' });
            return string.Format("{0}/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc{1}", baseUrl, "/FileWasSuccessfullyUploaded_v2");
        }

        internal abstract StorageType StorageType { get; }

        internal abstract Task<IssueReporterRequestResult> UploadPackageAsync(
            StorageConnectionData storageConnectionData,
            StorageServiceData storageServiceData,
            ClientCertificate clientCertificate,
            Stream packageContext,
            string packageName,
            IStorageClientFactory storageClientFactory,
            INetworkClientFactory networkClientFactory);
    }
}
