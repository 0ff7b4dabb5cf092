/*
 * Builds HTTP readers, writers and deleters for a target address, each over a freshly created
 * network client. CreateNetworkClient resolves the client certificate from its alias. It attaches
 * basic-auth credentials when either value is present and adds the session id header when user
 * credentials are given. The returned object then owns that client.
 */
using System;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Deleting;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Reading;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Writing;
using DalleZo.Core.Interfaces.NetworkCommunication;
using ServerCredential = DalleZo.Core.Interfaces.NetworkCommunication.ServerCredential;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication
{
    public class HttpNetworkCommunication: INetworkCommunication
    {
        readonly INetworkClientFactory _networkClientFactory;
        readonly IClientCertificateFactory _clientCertificateFactory;

        public HttpNetworkCommunication(INetworkClientFactory networkClientFactory, IClientCertificateFactory clientCertificateFactory)
        {
            _networkClientFactory = networkClientFactory;
            _clientCertificateFactory = clientCertificateFactory;
        }

        public INetworkReader GetReader(NetworkParams networkParams)
        {
            var networkClient = CreateNetworkClient(networkParams);
            return new HttpNetworkReader(networkClient, networkParams.Address);
        }

        public INetworkWriter GetWriter(NetworkParams networkParams, long contentLength)
        {
            var networkClient = CreateNetworkClient(networkParams);
            return new HttpNetworkWriter(networkClient, networkParams.Address);
        }

        public INetworkDeleter GetDeleter(NetworkParams networkParams, long contentLength)
        {
            var networkClient = CreateNetworkClient(networkParams);
            return new HttpNetworkDeleter(networkClient, networkParams.Address);
        }

        INetworkClient CreateNetworkClient(NetworkParams networkParams)
        {
            // Blocks on the asynchronous certificate lookup. The factory is called with whatever
            // alias is set, null included.
            var certificate = _clientCertificateFactory.CreateAsync(networkParams.ClientCertificateAlias).Result;

            ServerCredential serverCredential;
            // Credentials are left out only when login and password are both null or empty. A
            // login alone still produces a credential with an empty or null password.
            if (String.IsNullOrEmpty(networkParams.BasicAuthLogin) && String.IsNullOrEmpty(networkParams.BasicAuthPassword))
            {
                serverCredential = null;
            }
            else
            {
                serverCredential = new ServerCredential
                {
                    UserName = networkParams.BasicAuthLogin,
                    Password = networkParams.BasicAuthPassword
                };
            }

            var networkClient = _networkClientFactory.
                Create(certificate, serverCredential);

            // For Azure storage, SalesFolder passes no user credentials, so no session header is
            // added.
            if (networkParams.UserCredentials != null)
            {
                networkClient.AddSessionIdToRequestHeader(networkParams.UserCredentials.SessionId.ToString());
            }

            // Each call builds a new client, so two returned objects never share one.
            return networkClient;
        } 
    }
}
