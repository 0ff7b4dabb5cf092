namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zruseni stahovani.
    /// </summary>
    public class DownloadingCancelledEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DownloadingCancelledEventArgs.
        /// </summary>
        /// <param name="salesFolderDocument"></param> 
        internal DownloadingCancelledEventArgs(SalesFolderFileDocument salesFolderDocument)
        {
            // Carries the file document whose download was cancelled.
            SalesFolderDocument = salesFolderDocument;
        }

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }
    }
}
