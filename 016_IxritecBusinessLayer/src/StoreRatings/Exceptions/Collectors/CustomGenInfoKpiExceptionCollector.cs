namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.StoreRatings.Repository;

    /// <summary>
    /// Collects the gen infos as custom kpi exception
    /// </summary>
    internal class CustomGenInfoKpiExceptionCollector : CustomKpiExceptionCollector
    {
        /// <summary>
        /// Repository used to select custom sql statement based data
        /// </summary>
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;
        /// <summary>
        /// Creates general info definitions (for distinct id)
        /// </summary>
        private readonly GenInfoDefinitionFactory _genInfoDefinitionFactory;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomGenInfoKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRatingConfigurationRepository">repository used to select custom sql statement based data</param>
        /// <param name="parameters">configuration parameters for exception customization</param>
        public CustomGenInfoKpiExceptionCollector( StoreRatingConfigurationRepository storeRatingConfigurationRepository, XmlCustomizationExceptionParameters parameters)
            : base(parameters)
        {
            // Only the repository runs the configured SQL. It may return a null reader, and the
            // collector handles that.
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;
            _genInfoDefinitionFactory = new GenInfoDefinitionFactory();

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
             // Both the statement and the column name come from the customization configuration.
             var exceptionGenInfos = new List<GenInfoDefinition>();
             var sqlStatement = Parameters.SqlStatement;
             var sqlField = Parameters.SqlField;
           // The configured statement gets the category ID; how the category is applied is left to
           // the repository.
           using (var exceptionGenInfosReader = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId, null))
            {
                // A null reader yields no exception instead of a failure.
                if(exceptionGenInfosReader != null)
                foreach (var exceptionLocationsData in exceptionGenInfosReader)
                {
                    var sqlFieldValue = exceptionLocationsData.GetStringValue(sqlField, true);
                    // Values that do not name an existing general info definition are silently
                    // dropped.
                    var genInfo = GenInfoDefinition.GetIfExists(sqlFieldValue);

                    if (genInfo != null)
                    {
                        var genInfoDefinition = _genInfoDefinitionFactory.CreateGenInfo(genInfo.Value);
                        exceptionGenInfos.Add(genInfoDefinition);
                    }
                }
            }

            // Null means the configured query matched no known general info.
            return exceptionGenInfos.Count > 0 ? new CustomKpiGenInfoException(exceptionGenInfos, Parameters) : null;
        }
    }
}
