/*
 * Snapshot of one monitoring answer's upload state: two photo counts and whether its session
 * metadata was sent. CreateAsync first awaits the session status from the metadata file.
 * Successful and SuccessfulWithServerFailed both count as sent, and in that case both counts are
 * forced to zero without calling the counting methods.
 */
using System;
using System.Threading.Tasks;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir
{
    class DirMetaDataPhotosStatus
    {
        internal DirMetaDataPhotosStatus(int monitoringAnsId, int totalPhotos, int uploadPhotos, bool wasMetaDataSent)
        {
            MonitoringAnsId = monitoringAnsId;
            TotalPhotos = totalPhotos;
            UploadPhotos = uploadPhotos;
            WasMetaDataSent = wasMetaDataSent;
        }

        internal int TotalPhotos { get; }
        internal int UploadPhotos { get; }
        internal int MonitoringAnsId { get; }
        internal bool WasMetaDataSent { get; }

        internal static async Task<DirMetaDataPhotosStatus> CreateAsync(DirSessionMetadataFile dirSessionMetadataFile)
        {
            var status = await dirSessionMetadataFile.GetSessionStatusAsync();
            bool wasSent = status.Equals(DirUploadStatus.Successful) ||
                           status.Equals(DirUploadStatus.SuccessfulWithServerFailed);
            // Example: an unsent session whose counting calls return 5 and 2 gives TotalPhotos 5,
            // UploadPhotos 2 and WasMetaDataSent false, while a sent session gives 0, 0 and true.
            int totalPhotosCount = wasSent ? 0 : dirSessionMetadataFile.GetTotalRirPhotosCount();
            return new DirMetaDataPhotosStatus(dirSessionMetadataFile.MonitoringAnsId,
                totalPhotosCount,
                wasSent ? 0 : dirSessionMetadataFile.GetUploadRirPhotosCount(), wasSent);
        }
    }
}
