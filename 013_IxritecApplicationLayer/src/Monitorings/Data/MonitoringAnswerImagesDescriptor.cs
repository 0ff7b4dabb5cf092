/*
 * Keeps, for each monitoring answer, its scenes and their images in a list that is loaded once
 * from a JSON file by GetDescriptorAsync. Answer ids are stored as strings: either an int or a
 * GUID, and an id that does not parse as an int marks a temporary answer. Every read and every
 * change runs under one semaphore. Each change rewrites the whole file before the semaphore is
 * released. The Remove methods return the images they dropped, so a caller can delete the matching
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	/// <summary>
	/// Records which scenes and images belong to which monitoring answer, kept as one JSON file in the shared data folder.
	/// An answer is keyed by its internal id, or by its temporary id (a GUID) until it is saved.
	/// </summary>
	internal class MonitoringAnswerImagesDescriptor
	{
		/// <summary>
		/// Name of the JSON file inside the folder given to GetDescriptorAsync.
		/// </summary>
		private const string FileName = "MonitoringAnswerImagesDescriptor.json";

		private readonly IFolder _folder;
		/// <summary>
		/// A one-slot semaphore serializes reads and changes, including the file write. A C# lock
		/// statement cannot be held across an await.
		/// </summary>
		private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
		/// <summary>
		/// Null until LoadAsync runs; the constructor is private, and GetDescriptorAsync loads the
		/// data before returning the descriptor.
		/// </summary>
		private List<AnswerEntry> _answers;

		private MonitoringAnswerImagesDescriptor(IFolder folder)
		{
			_folder = folder;
		}

		internal static async Task<MonitoringAnswerImagesDescriptor> GetDescriptorAsync(IFolder sharedDataFolder)
		{
			var descriptor = new MonitoringAnswerImagesDescriptor(sharedDataFolder);
			await descriptor.LoadAsync();

			return descriptor;
		}

		internal Task<IEnumerable<ImageData>> RemoveAnswerAsync(int answerId)
		{
			// Matches on the stored string, so 42 finds the answer stored as "42".
			return ChangeAsync(() => RemoveAnswers(x => x.AnswerId == answerId.ToString()));
		}

		internal Task<IEnumerable<ImageData>> RemoveScenesWithStatusAsync(MonitoringSceneStatus status)
		{
			return ChangeAsync(() =>
			{
				var removed = new List<ImageData>();
				foreach (var answer in _answers)
				{
					// Images are collected before RemoveAll, because the scenes are gone once it
					// runs.
					removed.AddRange(answer.Scenes.Where(x => x.Status == status).SelectMany(x => x.Images));
					answer.Scenes.RemoveAll(x => x.Status == status);
				}

				return (IEnumerable<ImageData>)removed;
			});
		}

		internal Task<IEnumerable<ImageData>> RemoveUnusedTemporaryAnswersAsync()
		{
			// Drops every answer whose id is not an int, which means every answer still keyed by
			// its GUID.
			return ChangeAsync(() => RemoveAnswers(x => !int.TryParse(x.AnswerId, out _)));
		}

		internal Task<IEnumerable<ImageData>> RemoveUnusedAnswersAsync(HashSet<int> usedAnswers)
		{
			// With usedAnswers {1}, "1" stays, while "2" and any GUID-keyed answer are removed.
			return ChangeAsync(() => RemoveAnswers(x => !int.TryParse(x.AnswerId, out var id) || !usedAnswers.Contains(id)));
		}

		internal Task<IEnumerable<ImageData>> GetImagesForSceneAsync(int answerId, Guid sceneId)
		{
			// An unknown answer or scene yields an empty list; a known scene yields a new list
			// built under the semaphore.
			return ReadAsync(() => (IEnumerable<ImageData>)(FindScene(answerId.ToString(), sceneId)?.Images.ToList() ?? new List<ImageData>()));
		}

		internal Task<IEnumerable<ImageData>> GetImagesForAnswerWithSceneStatusAsync(int answerId, UploadStatus status)
		{
			// A scene's status and the upload status share their numbering: NotSubmited/None, Submited/Running, Processed/Completed.
			return ReadAsync(() => (IEnumerable<ImageData>)(FindAnswer(answerId.ToString())?.Scenes.Where(x => (int)x.Status == (int)status).SelectMany(x => x.Images).ToList() ?? new List<ImageData>()));
		}

		internal Task<bool> GetAllScenesHasStatusAsync(int answerId, UploadStatus status)
		{
			// An unknown answer yields true, just as All does for an answer with no scenes.
			return ReadAsync(() => FindAnswer(answerId.ToString())?.Scenes.All(x => (int)x.Status == (int)status) ?? true);
		}

		internal Task<bool> ContainsAnswerAsync(int answerId)
		{
			return ReadAsync(() => FindAnswer(answerId.ToString()) != null);
		}

		internal Task<IEnumerable<SceneData>> GetScenesForSceneTypeAsync(int answerId, int sceneTypeId)
		{
			return GetScenesForSceneTypeAsync(answerId.ToString(), sceneTypeId);
		}

		internal Task<IEnumerable<SceneData>> GetScenesForSceneTypeAsync(Guid answerId, int sceneTypeId)
		{
			return GetScenesForSceneTypeAsync(answerId.ToString(), sceneTypeId);
		}

		/// <summary>
		/// The int and Guid overloads both convert the id to a string, so an answer keeps the key
		/// it was added with until ChangeAnswerIdAsync replaces it.
		/// </summary>
		internal Task AddImageAsync(int answerId, Guid sceneId, int sceneTypeId, string photoId, int axisX, int axisY, PhotoOrientation orientation, bool isCropped)
		{
			return AddImageAsync(answerId.ToString(), sceneId, sceneTypeId, photoId, axisX, axisY, orientation, isCropped);
		}

		internal Task AddImageAsync(Guid answerId, Guid sceneId, int sceneTypeId, string photoId, int axisX, int axisY, PhotoOrientation orientation, bool isCropped)
		{
			return AddImageAsync(answerId.ToString(), sceneId, sceneTypeId, photoId, axisX, axisY, orientation, isCropped);
		}

		internal Task RemoveImageAsync(int answerId, Guid sceneId, string photoId)
		{
			return RemoveImageAsync(answerId.ToString(), sceneId, photoId);
		}

		internal Task RemoveImageAsync(Guid answerId, Guid sceneId, string photoId)
		{
			return RemoveImageAsync(answerId.ToString(), sceneId, photoId);
		}

		/// <summary>
		/// When the answer, scene or photo is not found, nothing is modified, but ChangeAsync still
		/// rewrites the file.
		/// </summary>
		internal Task ChangeImageAsync(string answerId, Guid sceneId, int sceneTypeId, string photoId, PhotoOrientation orientation, bool isCropped)
		{
			return ChangeAsync(() =>
			{
				// Guid.ToString gives the lowercase hyphenated form, so photoId must be written
				// that way to match.
				var image = FindScene(answerId, sceneId)?.Images.FirstOrDefault(x => x.Id.ToString() == photoId);
				if (image != null)
				{
					image.Orientation = orientation;
					image.IsCropped = isCropped;
				}

				return true;
			});
		}

		internal Task ChangeSceneSeqNoAsync(int answerId, Guid sceneId, int newSequenceNumber)
		{
			return ChangeAsync(() =>
			{
				var scene = FindScene(answerId.ToString(), sceneId);
				if (scene != null)
				{
					scene.SeqNo = newSequenceNumber;
				}

				return true;
			});
		}

		internal Task ChangeSceneStatusAsync(int answerId, Guid sceneId, MonitoringSceneStatus status)
		{
			return ChangeAsync(() =>
			{
				var scene = FindScene(answerId.ToString(), sceneId);
				if (scene != null)
				{
					scene.Status = status;
				}

				return true;
			});
		}

		/// <summary>
		/// Only scenes already submitted change, so a draft of the scene type stays a draft.
		/// </summary>
		internal Task ChangeScenesStatusAsync(int answerId, int sceneTypeId, MonitoringSceneStatus status)
		{
			return ChangeAsync(() =>
			{
				var answer = FindAnswer(answerId.ToString());
				if (answer != null)
				{
					// For scenes of type 3 that are NotSubmited and Submited, only the second one
					// gets the new status.
					foreach (var scene in answer.Scenes.Where(x => x.SceneTypeId == sceneTypeId && x.Status != MonitoringSceneStatus.NotSubmited))
					{
						scene.Status = status;
					}
				}

				return true;
			});
		}

		internal Task ChangeAnswerIdAsync(Guid oldId, int newId)
		{
			return ChangeAsync(() =>
			{
				// Looks up the GUID's string form; if no answer was stored under it, the file is
				// still rewritten with no change.
				var answer = FindAnswer(oldId.ToString());
				if (answer != null)
				{
					answer.AnswerId = newId.ToString();
				}

				return true;
			});
		}

		private Task<IEnumerable<SceneData>> GetScenesForSceneTypeAsync(string answerId, int sceneTypeId)
		{
			// Scenes come in SeqNo order, each copied into a SceneData with its own list of
			// images.
			return ReadAsync(() => (IEnumerable<SceneData>)(FindAnswer(answerId)?.Scenes
				.Where(x => x.SceneTypeId == sceneTypeId)
				.OrderBy(x => x.SeqNo)
				.Select(x => new SceneData(x.SceneId, x.SeqNo, x.Status, x.Images.ToList()))
				.ToList() ?? new List<SceneData>()));
		}

		/// <summary>
		/// A scene seen for the first time is added as a draft, numbered after the scenes of its type.
		/// </summary>
		private Task AddImageAsync(string answerId, Guid sceneId, int sceneTypeId, string photoId, int axisX, int axisY, PhotoOrientation orientation, bool isCropped)
		{
			return ChangeAsync(() =>
			{
				var answer = FindAnswer(answerId);
				if (answer == null)
				{
					answer = new AnswerEntry { AnswerId = answerId };
					_answers.Add(answer);
				}

				var scene = answer.Scenes.FirstOrDefault(x => x.SceneId == sceneId);
				if (scene == null)
				{
					// With two scenes of type 5 already present, the new scene gets SeqNo 3.
					scene = new SceneEntry { SceneId = sceneId, SceneTypeId = sceneTypeId, SeqNo = answer.Scenes.Count(x => x.SceneTypeId == sceneTypeId) + 1, Status = MonitoringSceneStatus.NotSubmited };
					answer.Scenes.Add(scene);
				}

				// A photoId that is not a GUID makes Guid.Parse throw; the file is then not
				// written, and ChangeAsync's finally releases the semaphore.
				scene.Images.Add(new ImageData(Guid.Parse(photoId), axisX, axisY, orientation, isCropped));

				return true;
			});
		}

		private Task RemoveImageAsync(string answerId, Guid sceneId, string photoId)
		{
			// The result is the count of removed images, or null when the scene is not found.
			return ChangeAsync(() => FindScene(answerId, sceneId)?.Images.RemoveAll(x => x.Id.ToString() == photoId));
		}

		private IEnumerable<ImageData> RemoveAnswers(Func<AnswerEntry, bool> predicate)
		{
			// The snapshot is taken before RemoveAll. AnswerEntry does not override Equals, so
			// Contains matches the very same entries.
			var removedAnswers = _answers.Where(predicate).ToList();
			_answers.RemoveAll(x => removedAnswers.Contains(x));

			return removedAnswers.SelectMany(x => x.Scenes).SelectMany(x => x.Images).ToList();
		}

		private AnswerEntry FindAnswer(string answerId)
		{
			// If two entries share an id, the first one in the list wins.
			return _answers.FirstOrDefault(x => x.AnswerId == answerId);
		}

		private SceneEntry FindScene(string answerId, Guid sceneId)
		{
			return FindAnswer(answerId)?.Scenes.FirstOrDefault(x => x.SceneId == sceneId);
		}

		private async Task<T> ReadAsync<T>(Func<T> read)
		{
			await _lock.WaitAsync();
			try
			{
				return read();
			}
			finally
			{
				_lock.Release();
			}
		}

		private async Task<T> ChangeAsync<T>(Func<T> change)
		{
			await _lock.WaitAsync();
			try
			{
				// Runs before the save. If it throws, SaveAsync is skipped and the file keeps its
				// previous content.
				var result = change();
				await SaveAsync();

				return result;
			}
			finally
			{
				_lock.Release();
			}
		}

		private async Task LoadAsync()
		{
			_answers = new List<AnswerEntry>();

			var file = await _folder.TryGetFileAsync(FileName);
			if (file != null)
			{
				using (var reader = new StreamReader(await file.OpenStreamForReadAsync()))
				{
					// When the file deserializes to null, for example because it holds only
					// "null", the empty list stays in place.
					_answers = JsonConvert.DeserializeObject<List<AnswerEntry>>(await reader.ReadToEndAsync()) ?? _answers;
				}
			}
		}

		private async Task SaveAsync()
		{
			var file = await _folder.CreateFileAsync(FileName, true);
			using (var writer = new StreamWriter(await file.OpenStreamForWriteAsync()))
			{
				// Serializes the whole list on every change.
				await writer.WriteAsync(JsonConvert.SerializeObject(_answers));
			}
		}

		/// <summary>
		/// Shape stored in the JSON file. The Scenes default lets a new entry receive scenes
		/// straight away.
		/// </summary>
		private class AnswerEntry
		{
			public string AnswerId { get; set; }
			public List<SceneEntry> Scenes { get; set; } = new List<SceneEntry>();
		}

		private class SceneEntry
		{
			public Guid SceneId { get; set; }
			public int SceneTypeId { get; set; }
			public int SeqNo { get; set; }
			public MonitoringSceneStatus Status { get; set; }
			public List<ImageData> Images { get; set; } = new List<ImageData>();
		}
	}
}
