using DalleZo.Core.Implementations.NetworkCommunication;
using Ixritec.ApplicationLayer.NetworkCommunication;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the outcome of the whole update run, with a network error when one occurred.
    /// </summary>
    public class UpdateFinishedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy UpdateFinishedEventArgs.
        /// </summary>
        /// <param name="networkError"></param>
        /// <param name="networkStatus"></param>
        internal UpdateFinishedEventArgs(NetworkCommunicationException networkError, NetworkStatus networkStatus)
        {
            // NetworkError may be null when the update ended without a communication error.
            NetworkError = networkError;
            NetworkStatus = networkStatus;
        }

        /// <summary>
        /// Chyba ve koumunikaci se serverem.
        /// </summary>
        public NetworkCommunicationException NetworkError { get; private set; }

        /// <summary>
        /// Stav site.
        /// </summary>
        public NetworkStatus NetworkStatus { get; private set; }
    }
}
