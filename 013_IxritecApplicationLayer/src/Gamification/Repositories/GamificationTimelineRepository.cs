/*
 * Async bridge between the application's GameEvent and GameEventUpdateItem types and the
 * business-layer GameEvent kept by GamificationRepository. Events are read for display or upload,
 * saved with a flag telling whether they came from the server, and passed back after upload to
 * update their status. Every repository call runs through CustomTaskScheduler.Schedule, with
 * results captured in locals read after the await. The event type crosses the boundary as an int
 * cast to and from GameEventType, so the enum's numeric values must match what is stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post;
using Ixritec.BusinessLayer.Gamifications;
using GameEvent = Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get.GameEvent;

namespace Ixritec.ApplicationLayer.Gamification.Repositories
{
	internal class GamificationTimelineRepository
	{
		private readonly GamificationRepository _gamificationRepository;

		internal GamificationTimelineRepository()
		{
			_gamificationRepository = new GamificationRepository();
		}

		internal async Task<List<Guid>> GetGameEventsGuidsForGameAsync(int gameId)
		{
			// The empty list is only a starting value; the repository's list replaces it once the
			// scheduled work has run.
			List<Guid> result = new List<Guid>();
			await CustomTaskScheduler.Schedule(() => result = _gamificationRepository.GetGameEventsGuidsForGame(gameId));
			return result;
		}

		internal async Task<int> GetGameEventsDatesCountForGameAsync(int gameId)
		{
			int count = 0;
			await CustomTaskScheduler.Schedule(() => count = _gamificationRepository.GetGameEventsDatesCountForGame(gameId));
			return count;
		}

		internal async Task<GameEvent> GetGameEvent(Guid guid)
		{
			GameEvent result = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				// The stored Type int is cast to GameEventType as is.
				var gameEvent = _gamificationRepository.GetGameEvent(guid);
				result = new GameEvent
				{
					Guid = guid,
					Type = (GameEventType)gameEvent.Type,
					RefValue1 = gameEvent.RefValue1,
					RefValue2 = gameEvent.RefValue2,
					RefValue3 = gameEvent.RefValue3,
					Timestamp = gameEvent.Timestamp
				};
			});
			return result;
		}

		internal async Task<List<GameEventUpdateItem>> GetGameEventsForUploadAsync()
		{
			var eventsForUpload = new List<GameEventUpdateItem>();
			await CustomTaskScheduler.Schedule(
				() =>
				{
					var loadedEvents = _gamificationRepository.GetGameEventsForUpload();
					// Loading and conversion both happen inside the scheduled work, so the list is
					// complete when the await returns.
					foreach (var loadedEvent in loadedEvents)
					{
						var e = new GameEventUpdateItem
						{
							GameId = loadedEvent.GameId,
							Guid = loadedEvent.Guid,
							Type = (GameEventType)loadedEvent.Type,
							RefValue1 = loadedEvent.RefValue1,
							RefValue2 = loadedEvent.RefValue2,
							RefValue3 = loadedEvent.RefValue3,
							Timestamp = loadedEvent.Timestamp
						};
						eventsForUpload.Add(e);
					}
				});
			return eventsForUpload;
		}

		internal async Task SaveGameEventsAsync(IEnumerable<GameEvent> gameEvents, bool eventsFromServer)
		{
			var events = new List<BusinessLayer.Gamifications.GameEvent>();
			// Conversion happens before scheduling and only the repository write is scheduled, so
			// gameEvents is enumerated once, before the await.
			foreach (var eventForSave in gameEvents)
			{
				events.Add(new BusinessLayer.Gamifications.GameEvent
				{
					GameId = eventForSave.GameId,
					Guid = eventForSave.Guid,
					Type = (int)eventForSave.Type,
					RefValue1 = eventForSave.RefValue1,
					RefValue2 = eventForSave.RefValue2,
					RefValue3 = eventForSave.RefValue3,
					Timestamp = eventForSave.Timestamp
				});
			}
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.SaveGameEvents(events, eventsFromServer));
		}

		internal async Task UpdateUploadedStatusForGameEventsAsync(IEnumerable<GameEventUpdateItem> uploadedEvents)
		{
			var events = new List<BusinessLayer.Gamifications.GameEvent>();
			// Uses the same field-by-field mapping as SaveGameEventsAsync, so the repository
			// receives complete events rather than only their guids.
			foreach (var eventForSave in uploadedEvents)
			{
				events.Add(new BusinessLayer.Gamifications.GameEvent
				{
					GameId = eventForSave.GameId,
					Guid = eventForSave.Guid,
					Type = (int)eventForSave.Type,
					RefValue1 = eventForSave.RefValue1,
					RefValue2 = eventForSave.RefValue2,
					RefValue3 = eventForSave.RefValue3,
					Timestamp = eventForSave.Timestamp
				});
			}
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.UpdateUploadedStatusForGameEvents(events));
		}

		internal async Task ClearTableAsync(int? gameId = null)
		{
			// The optional gameId, null when omitted, is passed unchanged to
			// DeleteGamificationEvents.
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.DeleteGamificationEvents(gameId));
		}
	}
}
