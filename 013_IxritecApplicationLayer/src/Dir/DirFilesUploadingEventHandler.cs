/*
 * Value holder for upload progress: the number of files uploading against the total number of
 * files, both fixed at construction.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    public class DirFilesUploadingEventHandler
    {
        internal DirFilesUploadingEventHandler(int uploadingDirFilesCount, int totalDirFilesCount)
        {
            UploadingDirFilesCount = uploadingDirFilesCount;
            TotalDirFilesCount = totalDirFilesCount;
        }

        public int UploadingDirFilesCount { get; private set; }
        public int TotalDirFilesCount { get; private set; }
    }
}
