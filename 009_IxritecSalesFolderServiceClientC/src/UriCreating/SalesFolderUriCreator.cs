/*
 * Turns a sales-folder request into a storage link for one file. GetUrl asks the blob storage URL
 * provider for a storage entry, passing a permission letter per operation. It also sends the
 * session id, base server URI, an optional client certificate and an optional basic-auth
 * credential. It records the returned storage type on the parameters and builds the final link for
 * that type with the escaped file name. Failures other than network and cancellation exceptions
 * are wrapped in NetworkCommunicationException.
 */
using System;
using System.Threading.Tasks;
using DalleZo.AndroidServices.Core;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.StorageManager.Contract;
using DalleZo.StorageManager.Contract.UrlLinkCreator;

namespace Ixritec.SalesFolderService.Client.Core.UriCreating
{
    public class SalesFolderUriCreator: ISalesFolderUriCreator
    {
        readonly INetworkClientFactory _networkClientFactory;
        readonly IClientCertificateFactory _certificateFactory;

        public SalesFolderUriCreator(INetworkClientFactory networkClientFactory, IClientCertificateFactory certificateFactory)
        {
            _networkClientFactory = networkClientFactory;
            _certificateFactory = certificateFactory;
        }

        public string CreateUploadUri(SalesFolderParams salesFolderParams)
        {
            // The letters w, r and d are passed through as the permission string, together with
            // the fixed name SalesFolder.
            return GetUrl(salesFolderParams, "w");
        }

        public string CreateDownloadUri(SalesFolderParams salesFolderParams)
        {
            return GetUrl(salesFolderParams, "r");
        }

        public string CreateDeleteUri(SalesFolderParams salesFolderParams)
        {
            return GetUrl(salesFolderParams, "d");
        }

        public string GetUrl(SalesFolderParams salesFolderParams, string permissionString)
        {
            try
            {
                // UserCredentials must be set, since a null here surfaces as a wrapped
                // NetworkCommunicationException.
                var sessionId = salesFolderParams.UserCredentials.SessionId;
                var urlProvider = new BlobStorageUrlProvider(_networkClientFactory);
                var certificate = CreateCertificate(salesFolderParams.ClientCertificateAlias);
                var serverCredential = CreateServerCredential(salesFolderParams.BasicAuthLogin, salesFolderParams.BasicAuthPassword);
                var commParams = new NetworkCommunicationParams
                {
                    Certificate = certificate,
                    ServerCredential = serverCredential
                };
                // Blocks on the asynchronous call without a cancellation token.
                var blobStorage = urlProvider.GetBlobStorageServiceUrlAsync(sessionId.GetValue(), salesFolderParams.BaseServerUri, commParams, System.Threading.CancellationToken.None, permissionString, "SalesFolder").GetAwaiter().GetResult();
                // SalesFolder reads this value right after to decide which network settings to
                // send.
                salesFolderParams.StorageType = blobStorage.Type;
                // Example: a file named a b.pdf is escaped to a%20b.pdf before it is passed to the
                // link creator.
                return new UrlLinkCreatorFactory().Create(blobStorage.Type, salesFolderParams.BaseServerUri)
                    .CreateDownloadUrl(blobStorage.Url, Uri.EscapeDataString(salesFolderParams.FileName));
            }
            catch (NetworkCommunicationException)
            {
                // Network and cancellation exceptions pass through unchanged, keeping their type
                // and stack trace.
                throw;
            }
            catch (TaskCanceledException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Everything else, such as a null reference or a link-creation error, is wrapped
                // so callers handle one network exception type.
                throw new NetworkCommunicationException(ex);
            }
        }

        ClientCertificate CreateCertificate(string clientCertificateAlias)
        {
            ClientCertificate certificate = null;
            // No alias means no certificate and no factory call.
            if (!String.IsNullOrEmpty(clientCertificateAlias))
            {
                certificate = _certificateFactory.CreateAsync(clientCertificateAlias).Result;
            }
            return certificate;
        }

        ServerCredential CreateServerCredential(string basicAuthLogin, string basicAuthPassword)
        {
            ServerCredential serverCredential = null;
            // Either value alone is enough to send a credential.
            if (!String.IsNullOrEmpty(basicAuthLogin) || !String.IsNullOrEmpty(basicAuthPassword))
            {
                serverCredential = new ServerCredential
                {
                    UserName = basicAuthLogin,
                    Password = basicAuthPassword
                };
            }

            return serverCredential;
        }
    }
}
