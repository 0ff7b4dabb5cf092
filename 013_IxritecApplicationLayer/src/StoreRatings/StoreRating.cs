using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlStoreRating = Ixritec.BusinessLayer.StoreRatings.StoreRating;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Application-layer view of a store's overall rating. Instances are built through Create,
    /// which copies the scaled rating and the date.
    /// </summary>
    public class StoreRating
    {
        private readonly BlStoreRating _storeRating;
        private readonly StoreRatingRepository _storeRatingRepository;

        private StoreRating(BlStoreRating storeRating, StoreRatingRepository storeRatingRepository)
        {
            _storeRating = storeRating;
            _storeRatingRepository = storeRatingRepository;
        }

        /// <summary>
        /// Gets store rating rating.
        /// </summary>
        /// <value>The rating.</value>
        public decimal? Rating { get; private set; }

        /// <summary>
        /// Gets store rating date.
        /// </summary>
        /// <value>The rating date.</value>
		public DateTime? Date { get; private set; }

        /// <summary>
        /// Gets the trend for this store rating.
        /// </summary>
        /// <returns>Trend for this store rating.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
		public async Task<decimal?> GetTrendAsync()
        {
            // The trend comes from the repository and does not depend on this instance's fields.
            return await _storeRatingRepository.GetTrendAsync();
        }

        /// <summary>
        /// Gets the trend for this store rating.
        /// </summary>
        /// <returns>Trend for this store rating.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
        public async Task<decimal?> GetTrendInPercentageAsync()
        {
            return await _storeRatingRepository.GetTrendInPercentageAsync();
        }

        /// <summary>
        /// Method returns the collection of the sales drivers.
        /// </summary>
        /// <returns>Collection of <c>SalesDriver</c> instances.</returns>
        public async Task<CollectionPresenter<SalesDriver>> GetSalesDriversAsyc()
        {
            // Each call builds new SalesDriver instances, and each one shares this rating's
            // repository.
            List<SalesDriver> salesDrivers = new List<SalesDriver>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var drivers = _storeRating.SalesDrivers;
                // Items must be loaded before the foreach, and loading happens inside the
                // scheduled call because SalesDriver.Create requires the scheduler.
                drivers.LoadItems();

                foreach (var driver in drivers)
                {
                    salesDrivers.Add(SalesDriver.Create(driver, _storeRatingRepository));
                }
            });

            return new CollectionPresenter<SalesDriver>(salesDrivers);
        }

        /// <summary>
        /// Matheds creates the store rating application layer object and populates the data.
        /// </summary>
        /// <param name="storeRating">Store rating business object.</param>
        /// <returns>Store rating.</returns>
        [SchedulerInvocationRequired]
        internal static StoreRating Create(BlStoreRating storeRating, StoreRatingRepository storeRatingRepository)
        {
            // Needs a repository that is not null: FillProperties reads its formatter without
            // checking.
            var result = new StoreRating(storeRating, storeRatingRepository);
            result.FillProperties(storeRating);

            return result;
        }

        /// <summary>
        /// Methods fills the application layer store rating object with the data from the business layer store rating object.
        /// </summary>
        /// <param name="storeRating">Store rating business object.</param>
        private void FillProperties(BlStoreRating storeRating)
        {
            // Passes the same true flag as SalesTeamRating, so store and team ratings come out on
            // the same scale.
            Rating = _storeRatingRepository.StoreRatingFormater.GetScaledStoreRatingValue(storeRating.Rating, true);
            Date = storeRating.Date;
        }
    }
}
