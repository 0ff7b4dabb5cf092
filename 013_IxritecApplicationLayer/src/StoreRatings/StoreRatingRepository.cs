/*
 * Computes trends and history for one store rating by comparing it with the customer's earlier
 * ratings. The earlier ratings are loaded once on first use, limited to those dated before this
 * rating, and reused by every later call. Each async method runs its synchronous work through
 * CustomTaskScheduler and passes the result out through a captured local. Historical KPIs are
 * found by walking those ratings from the last entry backwards, matching by sales driver and then
 * by KPI internal id. Each match gets its own repository for its rating, so it can compute its own
 * trends in turn.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.StoreRatings;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using CustomerSTData = Ixritec.BusinessLayer.Customers.CustomerSTData;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    internal class StoreRatingRepository
    {
        private readonly CustomerSTData _customerSTData;
        private readonly Customer _customer;
        private readonly StoreRatingFormater _storeRatingFormater;
        private readonly BusinessLayer.StoreRatings.StoreRating _storeRatingBl;
        /// <summary>
        /// Stays null until InitStoreRatingsIfNeeded fills it, and every method that reads it calls
        /// that first.
        /// </summary>
        private System.Collections.Generic.List<BusinessLayer.StoreRatings.StoreRating> _storeRatings;

        internal StoreRatingRepository(BusinessLayer.StoreRatings.StoreRating storeRatingBl, CustomerSTData customerSTData, Customer customer, StoreRatingFormater storeRatingFormater)
        {
            _customerSTData = customerSTData;
            _customer = customer;
            _storeRatingFormater = storeRatingFormater;
            _storeRatingBl = storeRatingBl;
        }

        internal DateTime Date
        {
            // A rating with no date reports the current time instead.
            get { return _storeRatingBl.Date ?? CurrentDateTime.Instance.Get(); }
        }

        internal StoreRatingFormater StoreRatingFormater
        {
            get { return _storeRatingFormater; }
        }

        internal Customer Customer
        {
            get { return _customer; }
        }

        /// <summary>
        /// Returns the rating difference to the last earlier rating, or null when either rating is
        /// missing.
        /// </summary>
        internal async Task<decimal?> GetTrendAsync()
        {
            decimal? result = null;

            // The result is set inside the scheduled action and read after the await, so it is
            // only valid once the await completes.
            await CustomTaskScheduler.Schedule(() =>
                {
                    result = GetTrend();
                });

            return result;
        }

        /// <summary>
        /// Same as GetTrendAsync, but expressed as a percentage of the earlier rating.
        /// </summary>
        internal async Task<decimal?> GetTrendInPercentageAsync()
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
                {
                    result = GetTrend(true);
                });

            return result;
        }

        /// <summary>
        /// Returns the change in the KPI's achievement since the newest earlier rating that
        /// contains the KPI.
        /// </summary>
        internal async Task<decimal?> GetTrendAsync(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetTrend(keyPerformanceIndicator);
            });

            return result;
        }

        internal async Task<decimal?> GetTrendInPercentageAsync(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetTrend(keyPerformanceIndicator, true);
            });

            return result;
        }

        /// <summary>
        /// Builds one KPI for each earlier rating that contains the indicator, newest first. Each
        /// is backed by a repository for that rating, so it can compute its own trends against
        /// ratings older than it.
        /// </summary>
        internal async Task<CollectionPresenter<KeyPerformanceIndicator>> GetHistoricalKeyPerformanceIndicatorsAsync(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            CollectionPresenter<KeyPerformanceIndicator> result = null;
            var historicalKeyPerformanceIndicators = new List<KeyPerformanceIndicator>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    // This must run first because GetHistoricalKeyPerformanceIndicators reads
                    // _storeRatings without a null check.
                    InitStoreRatingsIfNeeded();

                    foreach (var tuple in GetHistoricalKeyPerformanceIndicators(keyPerformanceIndicator, false))
                    {
                        var repository = new StoreRatingRepository(tuple.Item2, _customerSTData, _customer, _storeRatingFormater);
                        var historicalKeyPerformanceIndicator = KeyPerformanceIndicator.Create(tuple.Item1, keyPerformanceIndicator.SalesDriver, repository);
                        historicalKeyPerformanceIndicators.Add(historicalKeyPerformanceIndicator);
                    }

                    result = new CollectionPresenter<KeyPerformanceIndicator>(historicalKeyPerformanceIndicators);
                });

            return result;
        }

        /// <summary>
        /// The current achievement is fetched before scheduling. If it is null, the history is
        /// never loaded and null is returned.
        /// </summary>
        internal async Task<decimal?> GetTrendAsync(KpiProductCategory kpiProductCategory)
        {
            decimal? result = null;

            var achievement = await kpiProductCategory.GetAchievementAsync();

            if (achievement.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                    {
                        InitStoreRatingsIfNeeded();

                        // Earlier ratings are examined newest first until one has the category,
                        // so the loop can end without a value when none of them has it.
                        foreach (var tuple in GetHistoricalKeyPerformanceIndicators(kpiProductCategory.KeyPerformanceIndicator, false))
                        {
                            var historicalAchievement = tuple.Item1.GetAchievementForProductCategory(kpiProductCategory.ProductCategory.BlProductCategory);

                            if (historicalAchievement.HasValue)
                            {
                                // For example, an achievement of 80 against a historical 65 gives
                                // 15. This trend is always an absolute difference, never a
                                // percentage.
                                result = achievement.Value - historicalAchievement.Value;
                                break;
                            }
                        }
                    });
            }

            return result;
        }

        /// <summary>
        /// Earlier indicators are looked up by the category's own KPI. The built KPIs take the
        /// sales driver of the passed KPI.
        /// </summary>
        internal async Task<CollectionPresenter<KpiProductCategory>> GetHistoricalKpiProductCategoriesAsync(KeyPerformanceIndicator keyPerformanceIndicator, KpiProductCategory kpiProductCategory)
        {
            CollectionPresenter<KpiProductCategory> result = null;
            var historicalKpiProductCategories = new List<KpiProductCategory>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    InitStoreRatingsIfNeeded();

                    foreach (var tuple in GetHistoricalKeyPerformanceIndicators(kpiProductCategory.KeyPerformanceIndicator, false))
                    {
                        var repository = new StoreRatingRepository(tuple.Item2, _customerSTData, _customer, _storeRatingFormater);
                        var historicalKpiProductCategory = new KpiProductCategory(KeyPerformanceIndicator.Create(tuple.Item1, keyPerformanceIndicator.SalesDriver, repository), kpiProductCategory.ProductCategory, repository);
                        historicalKpiProductCategories.Add(historicalKpiProductCategory);
                    }

                    result = new CollectionPresenter<KpiProductCategory>(historicalKpiProductCategories);
                });

            return result;
        }

        private decimal? GetTrend(bool inPercentage = false)
        {
            decimal? result = null;

            if (_storeRatingBl.Rating.HasValue)
            {
                InitStoreRatingsIfNeeded();

                // Only the last entry is compared, so if it has no rating the trend is null even
                // when older entries have one.
                var lastStoreRating = _storeRatings.LastOrDefault();

                if (lastStoreRating != null)
                {
                    if (lastStoreRating.Rating.HasValue)
                    {
                        result = CalculateTrend(inPercentage, _storeRatingBl.Rating.Value, lastStoreRating.Rating.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For a percentage, an actual 90 against a historical 75 gives (15/75)*100 = 20. A
        /// historical value of 0 gives 0, 100 or -100 by the sign of the actual value, which avoids
        /// dividing by zero. Otherwise the result is the plain difference, 90 - 75 = 15.
        /// </summary>
        private decimal CalculateTrend(bool inPercentage, decimal actualValue, decimal historicalValue)
        {
            decimal result;

            if (inPercentage)
            {
                if (historicalValue == decimal.Zero)
                {
                    result = actualValue == decimal.Zero ? 0 : actualValue > decimal.Zero ? 100 : -100;
                }
                else
                {
                    result = ((actualValue - historicalValue)/historicalValue)*100;
                }
            }
            else
            {
                result = actualValue - historicalValue;
            }

            return result;
        }

        private decimal? GetTrend(KeyPerformanceIndicator keyPerformanceIndicator, bool inPercentage = false)
        {
            decimal? result = null;

            if (keyPerformanceIndicator.Achievement.HasValue)
            {
                InitStoreRatingsIfNeeded();

                // Only the newest earlier rating holding the KPI is checked. If its achievement is
                // null, the trend is null without looking further back.
                var tuple = GetHistoricalKeyPerformanceIndicators(keyPerformanceIndicator, true).FirstOrDefault();

                if (tuple != null)
                {
                    if (tuple.Item1.Achievement.HasValue)
                    {
                        result = CalculateTrend(inPercentage, keyPerformanceIndicator.Achievement.Value, tuple.Item1.Achievement.Value);
                    }
                }
            }

            return result;
        }

        private void InitStoreRatingsIfNeeded()
        {
            if (_storeRatings == null)
            {
                _storeRatings = new List<BusinessLayer.StoreRatings.StoreRating>();

                // Ratings are requested for the current session user, so the history depends on
                // who is signed in.
                var storeRatingCollection = _customerSTData.GetStoreRatings(ApplicationSessionContext.Instance.CurrentUser.BlUser, _storeRatingFormater);
                storeRatingCollection.LoadItems();

                // Date is nullable, so the lifted < comparison is false when either date is null.
                // A rating with no date therefore gets no history, and undated earlier ratings are
                // skipped.
                foreach (var storeRating in storeRatingCollection.Where(x => x.Date < _storeRatingBl.Date))
                {
                    _storeRatings.Add(storeRating);
                }
            }
        }

        /// <summary>
        /// Returns pairs of the found indicator and the rating it came from, ordered from the last
        /// stored rating backwards.
        /// </summary>
        private List<Tuple<BusinessLayer.StoreRatings.KeyPerformanceIndicator, BusinessLayer.StoreRatings.StoreRating>> GetHistoricalKeyPerformanceIndicators(KeyPerformanceIndicator keyPerformanceIndicator, bool onlyFirst)
        {
            var result = new List<Tuple<BusinessLayer.StoreRatings.KeyPerformanceIndicator, BusinessLayer.StoreRatings.StoreRating>>();
            // With onlyFirst, the loop stops after the first rating that yields an indicator, so
            // the list then holds at most one pair.
            BusinessLayer.StoreRatings.KeyPerformanceIndicator historicalKeyPerformanceIndicator = null;

            // The found indicator is reset for each rating, so a rating is only paired with an
            // indicator found in that rating.
            for (var i = _storeRatings.Count - 1; i >= 0 && (!onlyFirst || historicalKeyPerformanceIndicator == null); i--)
            {
                var storeRating = _storeRatings[i];
                historicalKeyPerformanceIndicator = null;

                var salesDrivers = storeRating.SalesDrivers;

                // Drivers are loaded here only when the collection is not yet loaded.
                if (!salesDrivers.IsLoaded)
                {
                    salesDrivers.LoadItems();
                }

                // The driver is matched by the current KPI's sales driver internal id, and the
                // indicator inside it by the KPI's internal id.
                var salesDriver = salesDrivers.GetSalesDriver(keyPerformanceIndicator.SalesDriver.SalesDriverInternalId);

                if (salesDriver != null)
                {
                    historicalKeyPerformanceIndicator = GetHistoricalKeyPerformanceIndicator(salesDriver, keyPerformanceIndicator.KeyPerformanceIndicatorBl.KeyPerformanceIndicatorInternalId);
                }

                // When no driver matched, salesDriver is null and the filter excludes none, so
                // every driver is scanned.
                if (historicalKeyPerformanceIndicator == null)
                {
                    // The fallback scans the other drivers and stops at the first one that holds
                    // the indicator.
                    foreach (var sd in salesDrivers.Where(x => !x.Equals(salesDriver)))
                    {
                        historicalKeyPerformanceIndicator = GetHistoricalKeyPerformanceIndicator(sd, keyPerformanceIndicator.KeyPerformanceIndicatorBl.KeyPerformanceIndicatorInternalId);
                        if (historicalKeyPerformanceIndicator != null)
                        {
                            break;
                        }
                    }
                }

                if (historicalKeyPerformanceIndicator != null)
                {
                    result.Add(new Tuple<BusinessLayer.StoreRatings.KeyPerformanceIndicator, BusinessLayer.StoreRatings.StoreRating>(historicalKeyPerformanceIndicator, storeRating));
                }
            }

            return result;
        }

        /// <summary>
        /// Searches one driver's indicators by internal id with ordinal, case-sensitive string
        /// equality, loading them first if needed, and returns null when none matches.
        /// </summary>
        private BusinessLayer.StoreRatings.KeyPerformanceIndicator GetHistoricalKeyPerformanceIndicator(BusinessLayer.StoreRatings.SalesDriver salesDriver, string internalId)
        {
            var keyPerformanceIndicator = salesDriver.KeyPerformanceIndicators;

            if (!keyPerformanceIndicator.IsLoaded)
            {
                keyPerformanceIndicator.LoadItems();
            }

            return keyPerformanceIndicator.FirstOrDefault(x => x.KeyPerformanceIndicatorInternalId.Equals(internalId));
        }
    }
}
