/*
 * Reads the configured fact sheet lifetime on the custom task scheduler and returns it to the
 * caller once that work completes.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.FactSheetConfiguration;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.FactSheet
{
	internal class FactSheetLivetimeService : IFactSheetLivetimeService
	{
		#region Public Methods
		public async Task<TimeSpan> GetFactSheetLivetimeAsync()
		{
			// Starts as a zero TimeSpan and is overwritten by the scheduled work before the await
			// completes.
			TimeSpan result = new TimeSpan();

			await CustomTaskScheduler.Schedule(() =>
			{
				result = FactSheetConfiguration.Instance.FactSheetLifeTime;
			});

			return result;
		}
		#endregion
	}
}
