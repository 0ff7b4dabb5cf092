/*
 * Holds the outcome of a fact sheet request: the file fetched, the last accessible one, the
 * network error, the network status and the offline-authentication flag. The setters are internal.
 */
using Ixritec.ApplicationLayer.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.FactSheet
{
    public class FactSheetResult
    {
        public IFile LastAccessibleFactSheet { get; internal set; }

        public NetworkCommunicationException NetworkError { get; internal set; }

        public NetworkStatus NetworkStatus { get; internal set; }

        public bool IsAuthenticationOfflineMode { get; internal set; }

        public IFile FactSheet { get; internal set; }
    }
}
