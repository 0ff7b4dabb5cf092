/*
 * Uploads an issue package to an on-premise service by splitting the stream into fixed-size chunks
 * and posting each chunk over a single network client. The session, package id and chunk count
 * headers are set once on that client for every request, while the index header is set again
 * before each chunk is posted. The deserialized result of the last chunk is what the method
 * returns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.IssueReporter.Contract;
using DalleZo.IssueReporter.Core.StorageServices;

namespace DalleZo.IssueReporter.Core.StorageConfigurationReading
{
    internal class OnPremiseStorageConfigurationType : StorageConfigurationType
    {
        private const string PackageIdentifierHeader = "packageId";
        private const string IndexIdentifierHeader = "index";
        private const string CountIdentifierHeader = "count";
        /// <summary>
        /// Chunk size in bytes, used when the service data gives no package size limit.
        /// </summary>
        private const Int64 DefaultTmgLimit = 10485760;

        internal override StorageType StorageType => StorageType.OnPremise;

        internal override async Task<IssueReporterRequestResult> UploadPackageAsync(StorageConnectionData storageConnectionData, StorageServiceData storageServiceData, ClientCertificate clientCertificate, Stream packageContext, string packageName, IStorageClientFactory storageClientFactory, INetworkClientFactory networkClientFactory)
        {
            UploadPackageResult actualUploadResult = null;

            var serializer = new DataSerializer();
            // A fresh identifier for each upload call, sent with every chunk of this package.
            var packageIdentifier = Guid.NewGuid();
            var maxPackageSize = storageServiceData.PackageSizeLimit.HasValue ? storageServiceData.PackageSizeLimit.Value : DefaultTmgLimit;
            // Example: a 25,000,000-byte stream with the default limit gives 25,000,000 /
            // 10,485,760 ≈ 2.38, rounded up to 3 chunks; an empty stream gives 0, so the loop
            // never runs and null is returned.
            var numberOfPackages = Math.Ceiling((decimal) packageContext.Length / maxPackageSize);

            using (var client = networkClientFactory.Create(clientCertificate, storageServiceData.ServerCredential))
            {
                client.AddSessionIdToRequestHeader(storageServiceData.UserSessionId.ToString());
                client.AddDefaultRequestHeader(PackageIdentifierHeader, packageIdentifier.ToString());
                client.AddDefaultRequestHeader(CountIdentifierHeader, numberOfPackages.ToString());

                for (int index = 1; index <= numberOfPackages; index++)
                {
                    client.AddDefaultRequestHeader(IndexIdentifierHeader, index.ToString());
                    using (var subStream = new SubStream(packageContext, 0L, maxPackageSize))
                    {
                        using (var response = await client.PostAsync(CreateOnPremiseUrl(storageServiceData, packageName), new NetworkClientStreamContent(subStream)).ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode();
                            using (var resultStream = await response.AsStreamForReadAsync().ConfigureAwait(false))
                            {
                                // This is overwritten on each pass, so only the result of the last
                                // chunk survives the loop.
                                actualUploadResult = serializer.Deserialize<UploadPackageResult>(resultStream);
                            }
                        }
                    }
                }

            }

            return actualUploadResult;
        }

        private string CreateOnPremiseUrl(StorageServiceData storageServiceData, string filename)
        {
            string baseUrl = storageServiceData.BaseUrl;
            baseUrl = baseUrl.TrimEnd(new[] { '/' });
            return string.Format("{0}/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc{1}", baseUrl, $"/UploadPackage_v2?fileName_v2={filename}");
        }
    }
}
