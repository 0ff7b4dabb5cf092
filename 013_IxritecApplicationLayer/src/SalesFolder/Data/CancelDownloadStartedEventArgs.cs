namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zahajeni ruseni stahovani.
    /// </summary>
    public class CancelDownloadStartedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy CancelDownloadStartedEventArgs.
        /// </summary>
        /// <param name="salesFolderDocument"></param>
        internal CancelDownloadStartedEventArgs(SalesFolderFileDocument salesFolderDocument)
        {
            // Carries the file document whose download cancellation has started.
            SalesFolderDocument = salesFolderDocument;
        }

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }
    }
}
