using DalleZo.Core.Implementations.NetworkCommunication;
using Ixritec.ApplicationLayer.NetworkCommunication;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the result of downloading a single file document, including a network error if there
    /// was one.
    /// </summary>
    public class DownloadFinishedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DownloadFinishedEventArgs.
        /// </summary>
        /// <param name="isLast"></param>
        /// <param name="networkError"></param>
        /// <param name="networkStatus"></param>
        /// <param name="salesFolderDocument"></param>
        internal DownloadFinishedEventArgs(bool isLast, NetworkCommunicationException networkError, NetworkStatus networkStatus, SalesFolderFileDocument salesFolderDocument)
        {
            // IsLast marks the final download of the run. It has an internal setter, so it can be
            // changed after the notice is constructed.
            IsLast = isLast;
            NetworkError = networkError;
            NetworkStatus = networkStatus;
            SalesFolderDocument = salesFolderDocument;
        }

        /// <summary>
        /// Jedna li se o poslendi dokument.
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

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }
    }
}
