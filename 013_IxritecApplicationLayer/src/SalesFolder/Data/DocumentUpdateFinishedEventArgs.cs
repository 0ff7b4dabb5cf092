using JetBrains.Annotations;
using DalleZo.Core.Implementations.NetworkCommunication;
using Ixritec.ApplicationLayer.NetworkCommunication;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the result of updating a single document. NetworkError is null when no communication
    /// error happened.
    /// </summary>
    public class DocumentUpdateFinishedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci turidy DocumentUpdateFinishedEventArgs.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="isLast"></param>
        /// <param name="networkError"></param>
        /// <param name="networkStatus"></param>
        internal DocumentUpdateFinishedEventArgs([NotNull] SalesFolderDocument document, bool isLast, [CanBeNull] NetworkCommunicationException networkError, NetworkStatus networkStatus)
        {
            Document = document;
            // IsLast tells listeners whether this notice belongs to the final document of the run.
            IsLast = isLast;
            NetworkError = networkError;
            NetworkStatus = networkStatus;
        }

        /// <summary>
        /// Informace o dokumentu.
        /// </summary>
        public SalesFolderDocument Document { get; private set; }

        /// <summary>
        /// Jedna li se o posledni dokument.
        /// </summary>
        public bool IsLast { get; internal set; }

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
