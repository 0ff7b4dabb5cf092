/*
 * Coordinates download, upload and delete of one file in a sales folder. Each operation first
 * checks the mandatory parameters, then asks the URI creator for a storage link, which also
 * records the storage type on the parameters. It then builds network parameters from that type and
 * hands off to the downloader, uploader or deleter. Transfer progress from those workers is
 * re-raised as events tagged with the file name.
 */
using System;
using Ixritec.SalesFolderService.Client.Core.ContentCopying;
using Ixritec.SalesFolderService.Client.Core.Deleting;
using Ixritec.SalesFolderService.Client.Core.Downloading;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;
using Ixritec.SalesFolderService.Client.Core.UriCreating;
using Ixritec.SalesFolderService.Client.Core.Uploading;
using DalleZo.Core.Interfaces.NetworkCommunication;
using ClientCertificate = DalleZo.Core.Interfaces.NetworkCommunication.ClientCertificate;

namespace Ixritec.SalesFolderService.Client.Core
{
    public class SalesFolder : ISalesFolder
    {
        readonly ISalesFolderUriCreator _salesFolderUriCreator;
        readonly INetworkParamsFactory _networkParamsFactory;
        readonly IDownloader _downloader;
        readonly IUploader _uploader;
        readonly IDeleter _deleter;

        public SalesFolder(ISalesFolderUriCreator salesFolderUriCreator,
            INetworkParamsFactory networkParamsFactory,
            IDownloader downloader,
            IUploader uploader,
            IDeleter deleter)
        {
            _salesFolderUriCreator = salesFolderUriCreator;
            _networkParamsFactory = networkParamsFactory;
            // The downloader and uploader keep their cancel flags as instance state, so concurrent
            // downloads on one SalesFolder share a single flag.
            _downloader = downloader;
            _uploader = uploader;
            _deleter = deleter;
        }

        /// <summary>
        /// Download and upload each get their own ContentCopier, so cancelling one does not stop
        /// the other's copy.
        /// </summary>
        public SalesFolder(INetworkCommunication networkCommunication, INetworkClientFactory networkClientFactory, IClientCertificateFactory clientCertificateFactory) :
            this(
                new SalesFolderUriCreator(networkClientFactory, clientCertificateFactory),
                new NetworkParamsFactory(),
                new Downloader(networkCommunication, new ContentCopier()),
                new Uploader(networkCommunication, new ContentCopier()),
                new Deleter(networkCommunication))
        { }

        /// <summary>
        /// Convenience entry point that wires in the HTTP network layer, built from the same
        /// factories the URI creator uses.
        /// </summary>
        public SalesFolder(INetworkClientFactory networkClientFactory, IClientCertificateFactory clientCertificateFactory) :
            this(
                new HttpNetworkCommunication(networkClientFactory, clientCertificateFactory),
                networkClientFactory,
                clientCertificateFactory)
        { }

        /// <summary>
        /// Raised with a null sender on the thread that enumerates the copy, once at the start and
        /// then once per reporting step.
        /// </summary>
        public event EventHandler<SalesFolderProgressChangedEventArgs> ProgressOfUploadChanged;
        public event EventHandler<SalesFolderProgressChangedEventArgs> ProgressOfDownloadChanged;
        public event EventHandler<SalesFolderProgressChangedEventArgs> ProgressOfDeleteChanged;

        /// <summary>
        /// Blocks until the download finishes and returns true when it was cancelled. It may throw
        /// ArgumentException, the URI creator's NetworkCommunicationException, or
        /// NetworkErrorException for a short download.
        /// </summary>
        public bool Download(SalesFolderParams salesFolderParams)
        {
            MakeSureSalesFolderParamsContainsMandatoryValues(salesFolderParams);

            // The URI must be created before the network parameters, because creating it sets
            // StorageType, which CreateNetworkParams reads.
            var uri = _salesFolderUriCreator.CreateDownloadUri(salesFolderParams);
            var networkParams = CreateNetworkParams(uri, salesFolderParams);
            // The lambda adds the file name to each (processed, total) pair from the copier.
            return _downloader.Download(networkParams, salesFolderParams.Stream, (processedLength, totalLength) => 
                InvokeProgressOfDownloadChangedEvent(salesFolderParams.FileName, processedLength, totalLength));
        }

        /// <summary>
        /// Cancels through the shared downloader, so it affects whichever download that instance is
        /// running.
        /// </summary>
        public void CancelDownlad()
        {
            _downloader.Cancel();
        }

        /// <summary>
        /// Upload needs a stream whose Length is readable, and it returns true when cancelled.
        /// </summary>
        public bool Upload(SalesFolderParams salesFolderParams)
        {
            MakeSureSalesFolderParamsContainsMandatoryValues(salesFolderParams);

            var uri = _salesFolderUriCreator.CreateUploadUri(salesFolderParams);
            var networkParams = CreateNetworkParams(uri, salesFolderParams);
            return _uploader.Upload(networkParams, salesFolderParams.Stream, (processedLength, totalLength) => 
                InvokeProgressOfUploadChangedEvent(salesFolderParams.FileName, processedLength, totalLength));
        }

        public void CancelUpload()
        {
            _uploader.Cancel();
        }

        /// <summary>
        /// Delete needs no stream, and it returns the deleter's success flag.
        /// </summary>
        public bool Delete(SalesFolderParams salesFolderParams)
        {
            MakeSureSalesFolderParamsContainsDeleteMandatoryValues(salesFolderParams);

            var uri = _salesFolderUriCreator.CreateDeleteUri(salesFolderParams);
            var networkParams = CreateNetworkParams(uri, salesFolderParams);
            return _deleter.Delete(networkParams, salesFolderParams.FileName);
        }

        static void MakeSureSalesFolderParamsContainsMandatoryValues(SalesFolderParams salesFolderParams)
        {
            // Only null is rejected, so an empty file name or server URI passes here.
            ThrowIfEmpty(salesFolderParams.BaseServerUri, "ServerUri");
            ThrowIfEmpty(salesFolderParams.FileName, "FileName");
            ThrowIfEmpty(salesFolderParams.UserCredentials, "UserCredentials");
            ThrowIfEmpty(salesFolderParams.Stream, "Stream");
        }

        static void MakeSureSalesFolderParamsContainsDeleteMandatoryValues(SalesFolderParams salesFolderParams)
        {
            ThrowIfEmpty(salesFolderParams.BaseServerUri, "ServerUri");
            ThrowIfEmpty(salesFolderParams.FileName, "FileName");
            ThrowIfEmpty(salesFolderParams.UserCredentials, "UserCredentials");
        }

        NetworkParams CreateNetworkParams(string uri, SalesFolderParams salesFolderParams)
        {
            NetworkParams networkParams;
            // For Azure storage the signed link is used alone: no session header, basic auth or
            // client certificate goes to the storage request.
            if (salesFolderParams.StorageType == DalleZo.StorageManager.Contract.StorageType.Azure)
            {
                networkParams = _networkParamsFactory.Create(
                                uri,
                                null,
                                null,
                                null,
                                null);
            }
            else
            {
                // Other storage types forward the session credentials, the basic-auth pair and the
                // certificate alias to the network layer.
                networkParams = _networkParamsFactory.Create(
                            uri,
                            salesFolderParams.UserCredentials,
                            salesFolderParams.BasicAuthLogin,
                            salesFolderParams.BasicAuthPassword,
                            salesFolderParams.ClientCertificateAlias);
            }
            return networkParams;
        }

        /// <summary>
        /// The name becomes the exception message, for example "Stream" when no stream was given.
        /// </summary>
        static void ThrowIfEmpty(object value, string valueName)
        {
            if (value == null)
            {
                throw new ArgumentException(valueName);
            }
        }

        void InvokeProgressOfUploadChangedEvent(string fileName, long processedLength, long totalLength)
        {
            // Raised with a null sender, and nothing happens when there are no subscribers.
            ProgressOfUploadChanged?.Invoke(null, new SalesFolderProgressChangedEventArgs(fileName, processedLength, totalLength));
        }

        void InvokeProgressOfDownloadChangedEvent(string fileName, long processedLength, long totalLength)
        {
            ProgressOfDownloadChanged?.Invoke(null, new SalesFolderProgressChangedEventArgs(fileName, processedLength, totalLength));
        }
    }
}
