/*
 * Async wrapper around GamificationRepository for the last known KPI values, kept either per KPI
 * or per current user, object type and object id. Each call runs its repository work through
 * CustomTaskScheduler.Schedule, and any result is written from inside the scheduled lambda into a
 * local that is read only after the await.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Gamifications;

namespace Ixritec.ApplicationLayer.Gamification.Repositories
{
	internal class GamificationKpiLastValueRepository
	{
		private readonly GamificationRepository _gamificationRepository;

		internal GamificationKpiLastValueRepository()
		{
			_gamificationRepository = new GamificationRepository();
		}

		internal async Task<decimal?> LoadKpiValueAsync(int gameKpiId)
		{
			decimal? kpiValue = null;
			await CustomTaskScheduler.Schedule(() => kpiValue = _gamificationRepository.GetGameKpiValue(gameKpiId));
			return kpiValue;
		}

		internal async Task<decimal?> LoadKpiValueForObjectAsync(int gameKpiId, string objectType, int? objectId)
		{
			decimal? kpiValue = null;
			// The current user's internal id is read inside the lambda, so it is taken from the
			// session when the scheduled work runs, not when the method is called.
			await CustomTaskScheduler.Schedule(
				() => kpiValue = _gamificationRepository.GetGameKpiValueForObject(
					ApplicationSessionContext.Instance.CurrentUser.UserInternalId, gameKpiId, objectType, objectId));
			return kpiValue;
		}

		internal async Task SaveKpiValueCacheAsync(int gameKpiId, decimal kpiValue)
		{
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.SaveGameKpiValue(gameKpiId, kpiValue));
		}

		internal async Task SaveKpiValueCacheAsync(int gameKpiId, string objectType, int objectId, decimal kpiValue)
		{
			await CustomTaskScheduler.Schedule(
				() => _gamificationRepository.SaveGameKpiValue(
					ApplicationSessionContext.Instance.CurrentUser.UserInternalId, gameKpiId, objectType, objectId, kpiValue));
		}

		internal async Task ClearTableAsync()
		{
			// Takes no key, unlike the load and save methods above.
			await CustomTaskScheduler.Schedule(() => _gamificationRepository.DeleteGamificationKpiLastValues());
		}
	}
}
