/*
 * Carries download progress as the count of blobs downloaded so far and the total count. Only code
 * inside the same assembly can construct it.
 */
namespace DalleZo.BlobSynchronization.Core
{
    public class BlobDownloadedEventHandler
    {
        internal BlobDownloadedEventHandler(int downloadedBlobsCount, int totalBlobsCount)
        {
            DownloadedBlobsCount = downloadedBlobsCount;
            TotalBlobsCount = totalBlobsCount;
        }

        public int DownloadedBlobsCount { get; private set; }
        public int TotalBlobsCount { get; private set; }
    }
}
