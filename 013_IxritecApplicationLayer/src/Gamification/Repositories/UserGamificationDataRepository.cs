/*
 * Persists each user's UserGamificationData as a JSON string through GamificationRepository, keyed
 * by the user's BlUser. Loading deserializes with DateTimeZoneHandling.Local, so DateTime values
 * come back converted to local time, while saving calls JsonConvert.SerializeObject without these
 * settings. Repository calls run through CustomTaskScheduler.Schedule.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Gamifications;

namespace Ixritec.ApplicationLayer.Gamification.Repositories
{
	internal class UserGamificationDataRepository
	{
		private readonly JsonSerializerSettings _jsonSerializerSettings;

		private readonly GamificationRepository _gamificationRepository;

		internal UserGamificationDataRepository()
		{

			_jsonSerializerSettings = new JsonSerializerSettings
			{
				DateTimeZoneHandling = DateTimeZoneHandling.Local
			};

			_gamificationRepository = new GamificationRepository();
		}

		internal async Task<UserGamificationData> LoadUserGamificationDataAsync(User user)
		{
			string userGamesDataSerialized = null;
			await CustomTaskScheduler.Schedule(
				() => userGamesDataSerialized = _gamificationRepository.GetGamificationUserData(user.BlUser));
			// A null string from the repository returns null without deserializing.
			return userGamesDataSerialized == null
				? null
				: JsonConvert.DeserializeObject<UserGamificationData>(userGamesDataSerialized, _jsonSerializerSettings);
		}

		internal async Task SaveUserGamificationDataAsync(User user, UserGamificationData data)
		{
			await CustomTaskScheduler.Schedule(
				() => _gamificationRepository.SaveGamificationUserData(user.BlUser, JsonConvert.SerializeObject(data)));
		}

		internal async Task ClearTableAsync()
		{
			// Takes no user, unlike load and save.
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.DeleteGamificationUserData());
		}
	}
}
