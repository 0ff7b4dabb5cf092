/*
 * Compares the store rating's activity with the customer's preceding activity and reports the
 * locations of the preceding one that lie in areas where the location count dropped.
 * CollectKpiException resolves both activities from the StoreRating, runs the SQL constant with
 * their ids through the inherited Database, and builds each location against the previous
 * activity. Null is returned when there is no rating activity, no earlier activity or no lost
 * location.
 */
namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Locations;

    /// <summary>
    /// Collects the locations as kpi exception
    /// </summary>
    internal class BuiltInLocationsKpiExceptionCollector : BuiltInKpiExceptionCollector
    {
        /// <summary>
        /// Sql statement that retrieves locations that where lost from last activity to store rating activity
        /// </summary>
        private const string SelectLocationExceptionLocations = @"
         SELECT LD_ID AS LocationId
           FROM LocationData
          WHERE APP_ID = @previousActivityId
            AND LD_LocationArea IN (SELECT PreviousLocationArea
                                      FROM (SELECT LD_LocationArea AS PreviousLocationArea,
                                                    Count(1) AS PreviousCount
                                              FROM LocationData
                                             WHERE APP_ID = @previousActivityId
                                             GROUP BY LD_LocationArea) AS Previous
                                         LEFT JOIN (SELECT LD_LocationArea AS CurrentLocationArea,
                                                           Count(1) AS CurrentCount
                                                      FROM LocationData
                                                     WHERE APP_ID = @currentActivityId
                                                     GROUP BY LD_LocationArea) AS Current 
                                                ON Current.CurrentLocationArea = Previous.PreviousLocationArea
                                     WHERE PreviousCount > coalesce(CurrentCount, 0))";

        /// <summary>
        /// Initializes a new instance of the <see cref="BuiltInLocationsKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRating">store rating for which exceptions will be collected</param>
        internal BuiltInLocationsKpiExceptionCollector(StoreRating storeRating)
            : base(storeRating)
        {
        }

        /// <summary>
        /// Collects the kpi exception based on store rating data
        /// </summary>
        /// <param name="productCategoryId">prod category id used within kpi (may be null)</param>
        /// <returns>
        /// exception data
        /// </returns>
        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            var foundLocations = new List<Location>();

            // Without an activity on the rating there is nothing to compare, so the method falls
            // through to return null.
            if (this.StoreRating.ActivityInternalId != null)
            {
                var currentActivity = new CustomerActivity(this.StoreRating.ActivityInternalId.Value);
                CustomerActivity previousActivity = null;
                // Loads the activities of the rating's user and customer so the preceding one can
                // be searched for.
                var allCustomerActivities = new ActivityCollection(this.StoreRating.User, this.StoreRating.Customer, null);
                allCustomerActivities.LoadItems();

                if (allCustomerActivities.Count > 0)
                {
                    // Takes the last item, in the collection's own order, whose Start is before
                    // the current activity's Start; when the collection is empty or none is
                    // earlier, previousActivity stays null.
                    previousActivity = (CustomerActivity)
                        allCustomerActivities.LastOrDefault(x => x.Start < currentActivity.Start);
                }

                if (previousActivity != null)
                {
                    // Per LD_LocationArea the query counts locations in the previous and current
                    // activity, treating an area missing from the current one as 0, and returns
                    // every previous location in areas where the count fell: 3 locations of one
                    // area before and 2 now returns all 3 previous ones, while 2 before and 2 now
                    // returns none.
                    using (var exceptionLocationsDbReader = this.Database.ExecuteQuery(
                        BuiltInLocationsKpiExceptionCollector.SelectLocationExceptionLocations,
                        true,
                        new DbIntParameter("previousActivityId", previousActivity.ActivityInternalId),
                        new DbIntParameter("currentActivityId", currentActivity.ActivityInternalId)))
                    {
                        foreach (var exceptionLocationsData in exceptionLocationsDbReader)
                        {
                            var locationId = exceptionLocationsData.GetIntValue("LocationId") ?? 0;
                            // Locations are tied to previousActivity because the returned LD_ID
                            // values come from that activity; a null id becomes 0.
                            foundLocations.Add(new Location(locationId, this.StoreRating.Customer, previousActivity));
                        }
                    }
                }
            }

            return foundLocations.Count > 0 ? new KpiLocationsException(foundLocations) : null;
        }
    }
}
