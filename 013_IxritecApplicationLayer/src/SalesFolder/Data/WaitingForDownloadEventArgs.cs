namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the file document that is queued for download.
    /// </summary>
    public class WaitingForDownloadEventArgs
    {
        /// <summary>
        /// Inicializuje tridu WaitingForDownloadEventArgs.
        /// </summary>
        /// <param name="salesFolderDocument"></param>
        internal WaitingForDownloadEventArgs(SalesFolderFileDocument salesFolderDocument)
        {
            SalesFolderDocument = salesFolderDocument;
        }

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }
    }
}
