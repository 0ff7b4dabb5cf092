namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Locations;
    using Ixritec.BusinessLayer.StoreRatings.Repository;

    /// <summary>
    /// Collects the locations as custom kpi exception
    /// </summary>
    internal class CustomLocationKpiExceptionCollector : CustomKpiExceptionCollector
    {
        /// <summary>
        /// Customer to which kpi exception locations relate
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// Activity to which missing locations relates
        /// </summary>
        private readonly CustomerActivity _activity;

        /// <summary>
        /// Repository used to select custom sql statement based data
        /// </summary>
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLocationKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRatingConfigurationRepository">repository used to select custom sql statement based data</param>
        /// <param name="parameters">configuration parameters for exception cutomization</param>
        /// <param name="customer">customer to which kpi exception locations relate</param>
        /// <param name="activity">activity to which kpi exception locations relate</param>
        internal CustomLocationKpiExceptionCollector( StoreRatingConfigurationRepository storeRatingConfigurationRepository, XmlCustomizationExceptionParameters parameters, Customer customer, CustomerActivity activity)
            : base(parameters)
        {
            // Every returned location uses this customer and activity, whichever rows the
            // configured query yields.
            _customer = customer;
            _activity = activity;
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;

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
            // The statement and the ID column name come from configuration.
            var foundLocations = new List<Location>();
            var sqlStatement = Parameters.SqlStatement;
            var sqlField = Parameters.SqlField;
            // The repository may return null, in which case no exception is produced.
            using (var exceptionLocationsReader = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId, null))
            {
                if (exceptionLocationsReader != null)
                {
                    foreach (var exceptionLocationsData in exceptionLocationsReader)
                    {
                        // A null ID becomes 0. It is added only if a location with that ID exists.
                        var locationId = exceptionLocationsData.GetIntValue(sqlField) ?? 0;
                        // IDs of locations that do not exist are dropped silently.
                        if (Location.CheckIfExists(locationId))
                        {
                            foundLocations.Add(new Location(locationId, _customer, _activity));
                        }
                    }
                }
            }

            // Null means no existing location was matched.
            return foundLocations.Count > 0 ? new CustomKpiLocationException(foundLocations, Parameters) : null;
        }
    }
}
