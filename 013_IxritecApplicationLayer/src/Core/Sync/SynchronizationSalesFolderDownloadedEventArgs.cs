/*
 * Carries a downloaded count and a total count for sales folder progress. Both are set by the
 * internal constructor and have private setters.
 */
namespace Ixritec.ApplicationLayer.Core.Sync
{
    public class SynchronizationSalesFolderDownloadedEventArgs
    {
        #region Constructors
        internal SynchronizationSalesFolderDownloadedEventArgs(int downloadedCount, int totalCount)
        {
            DownloadedCount = downloadedCount;
            TotalCount = totalCount;
        }
        #endregion

        #region Public properties
        public int DownloadedCount { get; private set; }
        public int TotalCount { get; private set; }
        #endregion
    }
}
