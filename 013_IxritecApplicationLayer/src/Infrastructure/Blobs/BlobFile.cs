using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Infrastructure.Blobs
{
    /// <summary>
    /// A file or photo kept in the images and documents folder under its network storage name.
    /// Data is null when the file was loaded or created without its content.
    /// </summary>
    public class BlobFile
    {
        private BlobFile(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Null when the name is empty or no such file exists.
        /// </summary>
        public static async Task<BlobFile> LoadExistingFileAsync(string fileName, bool loadData = true, bool isPublic = false)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var file = await ApplicationSessionContext.Instance.ImagesAndDocumentsFolder.TryGetFileAsync(fileName);
            if (file == null)
            {
                return null;
            }

            byte[] data = null;
            if (loadData)
            {
                using (var stream = await file.OpenStreamForReadAsync())
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    data = memoryStream.ToArray();
                }
            }

            return new BlobFile(fileName, data);
        }

        /// <summary>
        /// Stores the photo resized as asked under a new name and queues it on the uploader.
        /// </summary>
        public static async Task<BlobFile> CreateNewPhotoAsync(BlobUploader blobUploader, StandardizedPhoto photo,
            StandardizedPhotoResizingType resizingType = StandardizedPhotoResizingType.HighDefinition, string extension = "jpeg",
            NetworkStorageHash.ObjectType objectType = NetworkStorageHash.ObjectType.Photo, bool loadData = false)
        {
            var data = await photo.GetPhotoDataAsync(resizingType);
            return await CreateNewFileAsync(blobUploader, data, extension, objectType, loadData);
        }

        /// <summary>
        /// Stores the content under a new name and queues it on the uploader; with copy the
        /// returned file keeps the content.
        /// </summary>
        public static async Task<BlobFile> CreateNewFileAsync(BlobUploader blobUploader, byte[] content, string extension,
            NetworkStorageHash.ObjectType objectType, bool copy = false)
        {
            var fileName = NetworkStorageHash.GetFilename(objectType, extension);
            var file = await ApplicationSessionContext.Instance.ImagesAndDocumentsFolder.CreateFileAsync(fileName, true);
            using (var stream = await file.OpenStreamForWriteAsync())
            {
                await stream.WriteAsync(content, 0, content.Length);
                await stream.FlushAsync();
            }

            blobUploader.Add(new BlobFile(fileName, content));
            return new BlobFile(fileName, copy ? content : null);
        }
    }
}
