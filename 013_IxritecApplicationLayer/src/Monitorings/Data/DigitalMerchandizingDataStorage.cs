/*
 * Coordinates two stores for monitoring photos: a descriptor that records answers, scenes and
 * image metadata, and a photo storage that holds the image files and their thumbnails. Every
 * public operation first awaits InitAsync, which loads both stores from the session's shared data
 * folder, then calls one or both of them. For removals the descriptor drops its records and
 * returns the affected images, whose ids then name the files to delete. For additions metadata is
 * recorded first and the bytes are written afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Dir;
        
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	internal class DigitalMerchandizingDataStorage
	{
		/// <summary>
		/// Created on the first read of Instance and kept until ClearInstanceForTest sets it back
		/// to null.
		/// </summary>
		private static DigitalMerchandizingDataStorage _instance;
		
		public static DigitalMerchandizingDataStorage Instance
		{
			get 
			{
				if(_instance==null)
					_instance=new DigitalMerchandizingDataStorage();
				return _instance;	
			}
		}

		/// <summary>
		/// Both stores stay null until InitAsync loads them; after that each is reused by every
		/// call.
		/// </summary>
		private PhotoStorage _photoStorage;
		private MonitoringAnswerImagesDescriptor _imagesDescriptor;
			
		/// <summary>
		/// The records are removed before any file is deleted, so if a file deletion throws, the
		/// records are already gone and the remaining files stay on disk.
		/// </summary>
		public async Task RemoveAnswerAsync(int answerId)
		{
			await InitAsync();
			
			var images = await _imagesDescriptor.RemoveAnswerAsync(answerId);
			
			foreach (ImageData image in images)
			{
				await _photoStorage.RemovePhotoAndThumbnailAsync(image.Id.ToString());
			}
		}

		public async Task ClearUnsubmittedScenesAsync()
		{
			await InitAsync();
			
			// Passes only a status, so scenes with NotSubmited status are removed across all
			// answers, not just one.
			var images = await _imagesDescriptor.RemoveScenesWithStatusAsync(MonitoringSceneStatus.NotSubmited);
			
			foreach (var image in images)
			{
				await _photoStorage.RemovePhotoAndThumbnailAsync(image.Id.ToString());
			}
		}

		public async Task<IEnumerable<DirPhotoFileData>> GetDirPhotoDatas(int answerId, Guid sceneId) 
		{
			await InitAsync();
			
			var images = await _imagesDescriptor.GetImagesForSceneAsync(answerId, sceneId);
			
			// The descriptor's image list for the scene is turned into file data by the photo
			// storage.
			return await _photoStorage.GetDirPhotoDatasAsync(images);
		}

		/// <summary>
		/// Replaces the files stored under the same id by deleting them first, then writing the new
		/// ones; the descriptor is not touched, so the image's metadata stays as it was.
		/// </summary>
		public async Task<PhotoStorageData> ChangeImagesAsync(string id, byte[] photoBytes, byte[] thumbnailBytes) 
		{
			await InitAsync();
			
			await _photoStorage.RemovePhotoAndThumbnailAsync(id);
			
			return await _photoStorage.WritePhotoAndThumbnailAsync(id, photoBytes, thumbnailBytes);
		}

		public async Task RemovePhotoAsync(int answerId, Guid sceneId, string photoId)
		{
			await InitAsync();
			
			await _imagesDescriptor.RemoveImageAsync(answerId, sceneId, photoId);
			
			await _photoStorage.RemovePhotoAndThumbnailAsync(photoId);
		}

		/// <summary>
		/// Same steps as the int overload, for answers still keyed by a Guid; ChangeAnswerIdAsync
		/// moves such records to an int id.
		/// </summary>
		public async Task RemovePhotoAsync(Guid answerId, Guid sceneId, string photoId)
		{
			await InitAsync();
			
			await _imagesDescriptor.RemoveImageAsync(answerId, sceneId, photoId);
			
			await _photoStorage.RemovePhotoAndThumbnailAsync(photoId);
		}

		public async Task<PhotoStorageData> AddPhotoAsync(
			int answerId,
			Guid sceneId, 
			int sceneTypeId,
			string photoId,
			int axisX,
			int axisY,
			PhotoOrientation orientation,
			byte[] photoBytes, 
			byte[] thumbnailBytes,
			bool isCropped
			)
		{
			await InitAsync();

			// photoId is the key for both the metadata record and the written files.
			await _imagesDescriptor.AddImageAsync(answerId, sceneId, sceneTypeId, photoId, axisX, axisY, orientation, isCropped);

			return await _photoStorage.WritePhotoAndThumbnailAsync(photoId, photoBytes, thumbnailBytes);
		}

		public async Task<PhotoStorageData> AddPhotoAsync(
			Guid answerId,
			Guid sceneId, 
			int sceneTypeId, 
			string photoId,
			int axisX,
			int axisY,
			PhotoOrientation orientation,
			byte[] photoBytes, 
			byte[] thumbnailBytes,
			bool isCropped
		)
		{
			await InitAsync();

			await _imagesDescriptor.AddImageAsync(answerId, sceneId, sceneTypeId, photoId, axisX, axisY, orientation, isCropped);

			return await _photoStorage.WritePhotoAndThumbnailAsync(photoId, photoBytes, thumbnailBytes);
		}

		/// <summary>
		/// Stitched photos are written only to the photo storage; the descriptor gets no record of
		/// them.
		/// </summary>
		public async Task<IFile> AddStitchedPhotoAsync(string photoId, byte[] photoBytes) 
		{
			await InitAsync();
			
			return await _photoStorage.WriteStitchedPhotoAsync(photoId, photoBytes);
		}
		
		/// <summary>
		/// Takes the file name including its extension, unlike the photoId used by the other
		/// methods.
		/// </summary>
		public async Task RemoveStitchedPhotoAsync(string filenameWithExtension) 
		{
			await InitAsync();
			
			await _photoStorage.RemoveStitchedPhotoAsync(filenameWithExtension);
		}

		public async Task<IFile> GetThumbnailAsync(string photoId)
		{
			await InitAsync();
			
			return await _photoStorage.GetThumbnailAsync(photoId);
		}

		public async Task<IFile> GetPhotoAsync(string photoId)
		{
			await InitAsync();
			
			return await _photoStorage.GetPhotoAsync(photoId);
		}

		public async Task<IEnumerable<SceneData>> GetScenesForSceneTypeAsync(int answerId, int sceneTypeId)
		{
			await InitAsync();
			
			return await _imagesDescriptor.GetScenesForSceneTypeAsync(answerId, sceneTypeId);
		}

		public async Task ChangeSceneSeqNoAsync(int answerId, Guid sceneId, int newSequenceNumber)
		{
			await InitAsync();
			
			await _imagesDescriptor.ChangeSceneSeqNoAsync(answerId, sceneId, newSequenceNumber);
		}
		
		public async Task<IEnumerable<SceneData>> GetScenesForSceneTypeAsync(Guid answerId, int sceneTypeId)
		{
			await InitAsync();
			
			return await _imagesDescriptor.GetScenesForSceneTypeAsync(answerId, sceneTypeId);
		}

		public async Task ChangeSceneStatusAsync(int answerId, Guid sceneId, MonitoringSceneStatus status)
		{
			await InitAsync();
			
			await _imagesDescriptor.ChangeSceneStatusAsync(answerId, sceneId, status);
		}

		public async Task ChangeAnswerIdAsync(Guid oldId, int newId)
		{
			await InitAsync();
			
			await _imagesDescriptor.ChangeAnswerIdAsync(oldId, newId);
		}

		public async Task RemoveSceneImagesForAnswerWithStatusAsync(int answerId, UploadStatus status)
		{
			await InitAsync();
		   
			// The descriptor is only read here, so the image records stay; only the files are
			// deleted.
			var images = await _imagesDescriptor.GetImagesForAnswerWithSceneStatusAsync(answerId, status);
			
			foreach (var image in images)
			{
				await _photoStorage.RemovePhotoAndThumbnailAsync(image.Id.ToString());
			}
		}

		public async Task<bool> GetAllScenesUploaded(int answerId)
		{
			await InitAsync();
		   
			// Returns true only when the descriptor reports every scene of the answer as
			// Completed.
			return await _imagesDescriptor.GetAllScenesHasStatusAsync(answerId, UploadStatus.Completed);
		}

		public async Task<bool> ContainsAnswerAsync(int answerId)
		{
			await InitAsync();
		   
			return await _imagesDescriptor.ContainsAnswerAsync(answerId);
		}

		public async Task ChangeScenesUloadStatusAwait(int answerId, int sceneTypeId, MonitoringSceneStatus status)
		{
			await InitAsync();
		   
			// Sets the status of all scenes of the given scene type within the answer.
			await _imagesDescriptor.ChangeScenesStatusAsync(answerId, sceneTypeId, status);
		}

		public async Task ChangePhotoAsync(string answerId, Guid sceneId, int sceneTypeId, string photoId, PhotoOrientation orientation, bool isCropped)
		{
			await InitAsync();
		   
			// answerId is a string in this method; only metadata changes, and no files are
			// written.
			await _imagesDescriptor.ChangeImageAsync(answerId, sceneId, sceneTypeId, photoId, orientation, isCropped);
		}

		internal async Task<IFolder> GetPhotoStorageFolderAsync()
		{
			await InitAsync();

			return _photoStorage.DigitalMerchandizingImagesFolder;
		}

		/// <summary>
		/// Works in two passes: first temporary answers are dropped regardless of usedAnswers, then
		/// every answer not in usedAnswers; the files of each image returned by either pass are
		/// deleted.
		/// </summary>
		internal async Task DeleteUnunsedAnswersAsync(HashSet<int> usedAnswers)
		{
			await InitAsync();

			var unfinishedAnswers = await _imagesDescriptor.RemoveUnusedTemporaryAnswersAsync();

			foreach (var image in unfinishedAnswers)
			{
				await _photoStorage.RemovePhotoAndThumbnailAsync(image.Id.ToString());
			}

			var removedImagesFromAnswers = await _imagesDescriptor.RemoveUnusedAnswersAsync(usedAnswers);

			foreach (var image in removedImagesFromAnswers)
			{
				await _photoStorage.RemovePhotoAndThumbnailAsync(image.Id.ToString());
			}
		}

		/// <summary>
		/// After the reset, the next read of Instance builds a new object that loads both stores
		/// again.
		/// </summary>
		internal static void ClearInstanceForTest()
		{
			DigitalMerchandizingDataStorage._instance = null;
		}

		private async Task InitAsync()
		{
			// Each store loads only while its field is null; if a load throws, the field stays
			// null and the next call tries again.
			if (_photoStorage == null) 
			{
				_photoStorage = await PhotoStorage.GetPhotoStorageAsync(ApplicationSessionContext.Instance.SharedDataFolder);
			}

			if (_imagesDescriptor == null)
			{
				_imagesDescriptor = await MonitoringAnswerImagesDescriptor.GetDescriptorAsync(ApplicationSessionContext.Instance.SharedDataFolder);
			}
		}
	}
}
