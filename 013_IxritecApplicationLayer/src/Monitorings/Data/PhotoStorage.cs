/*
 * Stores digital-merchandising photo files in one subfolder of the shared data folder. Each photo
 * is stored as its id plus ".jpg", and its thumbnail as its id plus "_thumbnail.jpg". Stitched
 * photos follow the photo naming, so a stitched photo and a photo with the same id map to one
 * file. Deletions skip files that are missing, and GetDirPhotoDatasAsync joins descriptor image
 * data with the photo files it finds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Dir;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	/// <summary>
	/// Photo, thumbnail and stitched photo files of digital merchandising, kept in one folder under the shared data folder
	/// and named by photo id.
	/// </summary>
	internal class PhotoStorage
	{
		private const string FolderName = "DigitalMerchandizingImages";
		private const string PhotoExtension = ".jpg";
		private const string ThumbnailSuffix = "_thumbnail";

		private PhotoStorage(IFolder digitalMerchandizingImagesFolder)
		{
			DigitalMerchandizingImagesFolder = digitalMerchandizingImagesFolder;
		}

		internal IFolder DigitalMerchandizingImagesFolder { get; }

		internal static async Task<PhotoStorage> GetPhotoStorageAsync(IFolder sharedDataFolder)
		{
			// Every later call works in the folder returned here.
			return new PhotoStorage(await sharedDataFolder.CreateFolderAsync(FolderName));
		}

		internal async Task<PhotoStorageData> WritePhotoAndThumbnailAsync(string photoId, byte[] photoBytes, byte[] thumbnailBytes)
		{
			// For photoId "p1" this writes p1.jpg and then p1_thumbnail.jpg. If the thumbnail
			// write fails, the photo file stays.
			var photo = await WriteFileAsync(photoId + PhotoExtension, photoBytes);
			var thumbnail = await WriteFileAsync(photoId + ThumbnailSuffix + PhotoExtension, thumbnailBytes);

			return new PhotoStorageData(photo, thumbnail);
		}

		internal async Task RemovePhotoAndThumbnailAsync(string photoId)
		{
			// Missing files are skipped, so removing the same photo twice does no harm.
			await DeleteFileIfExistsAsync(photoId + PhotoExtension);
			await DeleteFileIfExistsAsync(photoId + ThumbnailSuffix + PhotoExtension);
		}

		internal Task<IFile> WriteStitchedPhotoAsync(string photoId, byte[] photoBytes)
		{
			return WriteFileAsync(photoId + PhotoExtension, photoBytes);
		}

		/// <summary>
		/// Takes a full file name with its extension, unlike the id-based methods.
		/// </summary>
		internal Task RemoveStitchedPhotoAsync(string filenameWithExtension)
		{
			return DeleteFileIfExistsAsync(filenameWithExtension);
		}

		internal Task<IFile> GetPhotoAsync(string photoId)
		{
			// Callers in this class treat a null result as a missing file.
			return DigitalMerchandizingImagesFolder.TryGetFileAsync(photoId + PhotoExtension);
		}

		internal Task<IFile> GetThumbnailAsync(string photoId)
		{
			return DigitalMerchandizingImagesFolder.TryGetFileAsync(photoId + ThumbnailSuffix + PhotoExtension);
		}

		/// <summary>
		/// Images whose photo file is missing are left out.
		/// </summary>
		internal async Task<IEnumerable<DirPhotoFileData>> GetDirPhotoDatasAsync(IEnumerable<ImageData> images)
		{
			var result = new List<DirPhotoFileData>();

			foreach (var image in images)
			{
				// Looks up the photo by the image's Guid string. The thumbnail is not checked.
				var photoFile = await GetPhotoAsync(image.Id.ToString());
				if (photoFile != null)
				{
					result.Add(new DirPhotoFileData(image.Id, image.X, image.Y, photoFile, image.IsCropped));
				}
			}

			return result;
		}

		private async Task<IFile> WriteFileAsync(string fileName, byte[] data)
		{
			var file = await DigitalMerchandizingImagesFolder.CreateFileAsync(fileName, true);
			using (var stream = await file.OpenStreamForWriteAsync())
			{
				// Writes the whole array from offset 0; the stream is disposed when the using
				// block ends.
				await stream.WriteAsync(data, 0, data.Length);
			}

			return file;
		}

		private async Task DeleteFileIfExistsAsync(string fileName)
		{
			// Looking the file up first lets a missing file be skipped instead of calling
			// DeleteAsync on it.
			var file = await DigitalMerchandizingImagesFolder.TryGetFileAsync(fileName);
			if (file != null)
			{
				await file.DeleteAsync();
			}
		}
	}
}
