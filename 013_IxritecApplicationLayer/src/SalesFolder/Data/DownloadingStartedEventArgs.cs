namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zahajeni stahovani.
    /// </summary>
    public class DownloadingStartedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DownloadingStartedEventArgs.
        /// </summary>
        /// <param name="isFirst"></param>
        /// <param name="salesFolderDocument"></param> 
        internal DownloadingStartedEventArgs(bool isFirst,SalesFolderFileDocument salesFolderDocument)
        {
            // IsFirst marks the first download of a run.
            SalesFolderDocument = salesFolderDocument;
            IsFirst = isFirst;
        }

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }

        /// <summary>
        /// O prvni dokument stahovani
        /// </summary>
        public bool IsFirst { get; internal set; }
    }
}
