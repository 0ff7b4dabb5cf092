using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlSalesDriver = Ixritec.BusinessLayer.StoreRatings.SalesDriver;


namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Application-layer view of a business sales driver. Its description and achievement are
    /// copied once by Create and then read back from these properties.
    /// </summary>
    public class SalesDriver
    {
        readonly BlSalesDriver _salesDriver;
        readonly StoreRatingRepository _storeRatingRepository;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        SalesDriver(BlSalesDriver salesDriver, StoreRatingRepository storeRatingRepository)
        {
            // The business object is kept so that its indicators can be loaded lazily later on.
            _salesDriver = salesDriver;
            _storeRatingRepository = storeRatingRepository;
        }
        
        /// <summary>
        /// Gets the description of the sales driver.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the kpi achievement as percentage of the sales driver.
        /// </summary>
        public decimal? KpiAchievement { get; set; }

        /// <summary>
        /// Gets the sales driver internal ID.
        /// </summary>
        internal int SalesDriverInternalId
        {
            // Read live from the business object, unlike the copied properties.
            get { return _salesDriver.SalesDriverInternalId; }
        }

        /// <summary>
        /// Method returns the collection of the key performance indicators.
        /// </summary>
        /// <returns>Collection of <c>KeyPerformanceIndicator</c> instances.</returns>
        public async Task<CollectionPresenter<KeyPerformanceIndicator>> GetKeyPerformanceIndicatorsAsync()
        {
            // Every call builds new KeyPerformanceIndicator instances, so instances from earlier
            // calls are never reused.
            List<KeyPerformanceIndicator> keyPerformanceIndicators = new List<KeyPerformanceIndicator>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var performanceIndicators = _salesDriver.KeyPerformanceIndicators;
                // Items are loaded inside the scheduled call, before they are enumerated.
                performanceIndicators.LoadItems();
                foreach (var performanceIndicator in performanceIndicators)
                {
                    // Each indicator gets a reference back to this driver and shares its
                    // repository.
                    keyPerformanceIndicators.Add(KeyPerformanceIndicator.Create(performanceIndicator, this, _storeRatingRepository));
                }
            });

            return new CollectionPresenter<KeyPerformanceIndicator>(keyPerformanceIndicators);
        }

        /// <summary>
        /// Creates the SalesDriver object and populates it's data.
        /// </summary>
        /// <param name="salesDriver"></param>
        /// <returns>The SalesDriver object.</returns>
        [SchedulerInvocationRequired]
        internal static SalesDriver Create(BlSalesDriver salesDriver, StoreRatingRepository storeRatingRepository)
        {
            // Create is marked as needing to run on the scheduler because FillProperties reads
            // from the business object.
            var result = new SalesDriver(salesDriver, storeRatingRepository);
            result.FillProperties(salesDriver);

            return result;
        }

        /// <summary>
        /// Fills the data.
        /// </summary>
        /// <param name="salesDriver">The sales driver.</param>
        void FillProperties(BlSalesDriver salesDriver)
        {
            Description = salesDriver.Description;
            KpiAchievement = salesDriver.KpiAchievement;
        }
    }
}
