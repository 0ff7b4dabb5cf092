using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Infrastructure.Blobs
{
    /// <summary>
    /// Collects the blob files created through it and hands them to the background blob
    /// synchronization for upload. Without background synchronization they wait for the next
    /// synchronization, which uploads every blob the database refers to.
    /// </summary>
    public class BlobUploader
    {
        private readonly List<BlobFile> _files = new List<BlobFile>();

        internal void Add(BlobFile file)
        {
            lock (_files)
            {
                _files.Add(file);
            }
        }

        public async Task BackgroundSynchronizationAsync()
        {
            var backgroundSynchronization = ApplicationSessionContext.Instance.BackgroundSynchronization;
            if (backgroundSynchronization == null)
            {
                return;
            }

            List<BlobFile> files;
            lock (_files)
            {
                files = new List<BlobFile>(_files);
                _files.Clear();
            }

            foreach (var file in files)
            {
                var data = file.Data ?? (await BlobFile.LoadExistingFileAsync(file.Name, true))?.Data;
                if (data != null)
                {
                    await backgroundSynchronization.UploadBlobAsync(data, file.Name);
                }
            }
        }
    }
}
