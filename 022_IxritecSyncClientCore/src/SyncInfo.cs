/*
 * Carries the settings for one sync run: connection, key, server address, credentials,
 * certificate, mode and user. All of these are fixed at construction. SyncDefinition can be
 * assigned later.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core
{
    public class SyncInfo
    {
        internal CancellationTokenSource CancellationTokenSource { get; }

        public SyncInfo(string connectionString, string key, string serverUri, ServerCredential serverCredential,
            ClientCertificate certificate, SyncMode syncMode, string userId)
        {
            ConnectionString = connectionString;
            Key = key;
            ServerUri = serverUri;
            ServerCredential = serverCredential;
            Certificate = certificate;
            SyncMode = syncMode;
            UserId = userId;
            // Starts empty. BeginSynchronizationRequestFactory passes this same dictionary into
            // the request, so entries added before initiating are sent.
            Parameters = new Dictionary<string, string>();
            // One source per run. Its token is passed to the HTTP calls in
            // SynchronizationInitiator and SynchronizationEnder.
            CancellationTokenSource = new CancellationTokenSource();
        }

        public string ConnectionString { get; }
        public string Key { get; }
        public string ServerUri { get; }
        public ServerCredential ServerCredential { get; }
        public ClientCertificate Certificate { get; }
        public SyncMode SyncMode { get; }
        public string SyncDefinition { get; set; }
        public string UserId { get; }

        public Dictionary<string, string> Parameters { get; }
    }
}
