namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zmene prubehu stahovani.
    /// </summary>
    public class DownloadProgressChangedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DownloadProgressChangedEventArgs.
        /// </summary>
        /// <param name="salesFolderDocument"></param> 
        /// <param name="processedLength"></param>
        /// <param name="totalLength"></param>
        internal DownloadProgressChangedEventArgs(SalesFolderFileDocument salesFolderDocument, ulong processedLength, ulong totalLength)
        {
            // Both lengths are unsigned; a listener computing a fraction has to guard against a
            // TotalLength of zero.
            SalesFolderDocument = salesFolderDocument;
            ProcessedLength = processedLength;
            TotalLength = totalLength;
        }

        /// <summary>
        /// Stahovany dokument
        /// </summary>
        public SalesFolderFileDocument SalesFolderDocument { get; private set; }

        /// <summary>
        /// Zpracovana delka.
        /// </summary>
        public ulong ProcessedLength { get; private set; }

        /// <summary>
        /// Celkova delka.
        /// </summary>
        public ulong TotalLength { get; private set; }
    }
}
