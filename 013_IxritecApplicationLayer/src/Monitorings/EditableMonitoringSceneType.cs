namespace Ixritec.ApplicationLayer.Monitorings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using Core;
	using Core.AyncSupport;
	using Core.Presenters;
	using Data;
	using Dir;

	/// <summary>
	/// Represents a scene type for a monitoring in progress.
	/// </summary>
	public class EditableMonitoringSceneType : MonitoringSceneType
	{
		#region Private fields

		/// <summary>
		/// Owned by the caller; this type only reads its ids and status and sets WasSceneSubmitted
		/// on it.
		/// </summary>
		private readonly EditableMonitoringAnswer _monitoringAnswer;
		private List<ReadOnlyMonitoringScene> _scenes;
		/// <summary>
		/// Completes when the latest scene load from storage has finished; null until a load
		/// starts, and again after an all-sent notification.
		/// </summary>
		private Task _scenesLoadTask;
		/// <summary>
		/// Starts at None so the first computed status of None raises no UploadStatusChanged; only
		/// a real change does.
		/// </summary>
		private UploadStatus? _uploadStatus;

		#endregion

		#region Constructor

		internal EditableMonitoringSceneType(BusinessLayer.Monitorings.MonitoringSceneType monitoringSceneType, EditableMonitoringAnswer monitoringAnswer)
			: base(monitoringSceneType)
		{
			_monitoringAnswer = monitoringAnswer;
			_uploadStatus = UploadStatus.None;

			// Subscribes to a session-wide event; Dispose must be called to unsubscribe, or the
			// session keeps this instance alive and keeps calling its handler.
			ApplicationSessionContext.Instance.AllSceneForSceneTypeSent += HandldeOnAllSceneForSceneTypeSent;
		}

		#endregion

		#region Public events

		/// <summary>
		/// An event that is raised when the upload status changed.
		/// </summary>
		public event EventHandler UploadStatusChanged;

		/// <summary>
		/// An event that is raised when an item is added to the collection of data.
		/// </summary>
		public event EventHandler<CollectionItemAddEventArgs<ReadOnlyMonitoringScene>> CollectionItemAdded;

		#endregion

		/// <summary>
		/// Gets scenes for capturing for this scene type.
		/// </summary>
		/// <returns>A task encapsulating the result.</returns>
		public async Task<CollectionPresenter<ReadOnlyMonitoringScene>> GetCapturedScenesAsync()
		{
			CollectionPresenter<ReadOnlyMonitoringScene> result = null;

			// Scenes load from storage once; later calls reuse _scenes, which submit handling
			// extends, until an all-sent notification clears the task.
			if (_scenesLoadTask == null)
			{
				// Set before the awaits so a second call made while loading does not start another
				// load; such a call waits on _scenesLoadTask instead.
				var loadCompletion = new TaskCompletionSource<bool>();
				_scenesLoadTask = loadCompletion.Task;

				try
				{
					var containsAnswer = _monitoringAnswer.MonitoringAnswerInternalId.HasValue;

					// An answer with no internal id, or one storage doesn't hold yet, leaves _scenes
					// null and the result null rather than empty.
					if (containsAnswer)
					{
						containsAnswer = await DigitalMerchandizingDataStorage.Instance.ContainsAnswerAsync(_monitoringAnswer.MonitoringAnswerInternalId.Value);
					}

					if (containsAnswer)
					{
						_scenes = new List<ReadOnlyMonitoringScene>();
						var sceneDatas = await DigitalMerchandizingDataStorage.Instance.GetScenesForSceneTypeAsync(_monitoringAnswer.MonitoringAnswerInternalId.Value, MonitoringSceneTypeInternalId);

						// Any scene past NotSubmited marks the answer as having had a submission, even
						// when it is the only such scene.
						if (sceneDatas.Any(x => !x.SceneStatus.Equals(MonitoringSceneStatus.NotSubmited)))
						{
							_monitoringAnswer.WasSceneSubmitted = true;
						}

						// Unsubmitted drafts are left out, so the collection and sequence numbers
						// count only submitted scenes.
						foreach (var sceneData in sceneDatas.Where(x => !x.SceneStatus.Equals(MonitoringSceneStatus.NotSubmited)))
						{
							_scenes.Add(new ReadOnlyMonitoringScene(sceneData));
						}
					}
				}
				finally
				{
					loadCompletion.SetResult(true);
				}
			}
			else
			{
				await _scenesLoadTask;
			}

			if (_scenes != null)
			{
				result = new CollectionPresenter<ReadOnlyMonitoringScene>(_scenes);
			}

			return result;
		}

		/// <summary>
		/// Creates a captured scene for this scene type.
		/// </summary>
		/// <param name="sceneId">The unique resource identifier of the scene or null if it will be generated.</param>
		/// <returns>A task encapsulating the result.</returns>
		public async Task<EditableMonitoringScene> CreateCapturedSceneAsync(Guid? sceneId = null)
		{
			// In foreground upload mode leftover unsubmitted drafts are cleared before a new draft
			// starts; other modes keep them.
			if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
			{
				await ClearUnsubmittedScenesAsync();
			}

			if (await _monitoringAnswer.GetDigitalProcessStatusAsync() != DigitalProcessStatus.NotMarked)
			{
				throw new InvalidOperationException("Unable create new scene");
			}

			var sceneDraft = new EditableMonitoringScene(this, _monitoringAnswer, sceneId);
			// The draft is hooked only until it submits; the submit handler unhooks it, so a draft
			// that never submits stays hooked.
			this.HookEvents(sceneDraft);

			return sceneDraft;
		}

		/// <summary>
		/// Restores a captured scene for this scene type.
		/// </summary>
		/// <returns>A task encapsulating the result.</returns>
		public async Task<EditableMonitoringScene> RestoreCapturedSceneAsync()
		{
			if (await _monitoringAnswer.GetDigitalProcessStatusAsync() != DigitalProcessStatus.NotMarked)
			{
				throw new InvalidOperationException("Unable restore scene");
			}

			var sceneDraft = await EditableMonitoringScene.RestoreEditableMonitoringSceneAsync(this, _monitoringAnswer);

			// Restore can find nothing to restore, in which case null is returned and nothing is
			// hooked.
			if (sceneDraft != null)
			{
				this.HookEvents(sceneDraft);
			}

			return sceneDraft;
		}

		/// <summary>
		/// Gets the upload status.
		/// </summary>
		/// <returns>A task encapsulating the result.</returns>
		public async Task<UploadStatus> GetUpdateStatusAsync()
		{
			var result = UploadStatus.None;

			if (_scenesLoadTask == null || !_scenesLoadTask.IsCompleted)
			{
				await GetCapturedScenesAsync();				
			}

			if (_scenes != null && _scenes.Count > 0)
			{
				// A single scene not yet Processed makes the status Running; no scenes,
				// or _scenes null, gives None.
				result = _scenes.All(x => x.Status == MonitoringSceneStatus.Processed) ? UploadStatus.Completed : UploadStatus.Running;
			}

			return result;
		}

		/// <summary>
		/// Disposes from this instance.
		/// </summary>
		internal void Dispose()
		{
			ApplicationSessionContext.Instance.AllSceneForSceneTypeSent -= HandldeOnAllSceneForSceneTypeSent;
		}

		/// <summary>
		/// Gets a new sequence number.
		/// </summary>
		/// <returns>A task encapsulating the result.</returns>
		internal async Task<int> GetNewSequenceNumberAsync()
		{
			if (_scenesLoadTask == null || !_scenesLoadTask.IsCompleted)
			{
				await GetCapturedScenesAsync();
			}

			if (_scenes == null)
			{
				// Keeps numbering from 1 when storage had no answer; e.g. with 2 loaded scenes the
				// next number is 3.
				_scenes = new List<ReadOnlyMonitoringScene>();
			}

			return _scenes.Count + 1;
		}

		#region Event raising

		/// <summary>
		/// Raises the event that <see cref="UploadStatus"/> changed.
		/// </summary>
		protected virtual void OnUploadStatusChanged()
		{
			EventHandler handler = this.UploadStatusChanged;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the event that an item was added to the collection of data.
		/// </summary>
		/// <param name="scene">The scene that was added.</param>
		protected virtual void OnCollectionItemAdded(ReadOnlyMonitoringScene scene)
		{
			EventHandler<CollectionItemAddEventArgs<ReadOnlyMonitoringScene>> handler = this.CollectionItemAdded;

			if (handler != null)
			{
				// The index is looked up after the add, so it is the scene's position in _scenes.
				handler(this, new CollectionItemAddEventArgs<ReadOnlyMonitoringScene>(scene, _scenes.IndexOf(scene)));
			}
		}

		#endregion

		/// <summary>
		/// async void: exceptions thrown after the await are not observed by the event raiser.
		/// </summary>
		private async void HandldeOnAllSceneForSceneTypeSent(object sender, AllSceneForSceneTypeSentEventArgs e)
		{
			// Forces the next status query to reload from storage, since scene statuses have
			// changed there.
			_scenesLoadTask = null;
			await this.RaiseUploadStatusChangedIfNeededAsync();
		}

		private void HookEvents(EditableMonitoringScene sceneDraft)
		{
			sceneDraft.Submited += this.HandleSceneOnSubmited;
		}

		private void UnhookEvents(EditableMonitoringScene sceneDraft)
		{
			sceneDraft.Submited -= this.HandleSceneOnSubmited;
		}

		private async void HandleSceneOnSubmited(object sender, MonitoringSceneSubmitEventArgs e)
		{
			this.UnhookEvents(e.SourceScene);

			if (_scenes == null)
			{
				_scenes = new List<ReadOnlyMonitoringScene>();
			}

			// The submitted scene is appended in memory; storage is not reread here.
			_scenes.Add(e.ReadOnlyScene);
			this.OnCollectionItemAdded(e.ReadOnlyScene);

			await this.RaiseUploadStatusChangedIfNeededAsync();
		}

		private async Task RaiseUploadStatusChangedIfNeededAsync()
		{
			var status = await this.GetUpdateStatusAsync();

			// Equals against a nullable compares the boxed value, so the event fires only when the
			// status differs from the last raised one.
			if (!status.Equals(_uploadStatus))
			{
				_uploadStatus = status;
				this.OnUploadStatusChanged();
			}
		}

		private async Task ClearUnsubmittedScenesAsync()
		{
			await DigitalMerchandizingDataStorage.Instance.ClearUnsubmittedScenesAsync();
		}
	}
}
