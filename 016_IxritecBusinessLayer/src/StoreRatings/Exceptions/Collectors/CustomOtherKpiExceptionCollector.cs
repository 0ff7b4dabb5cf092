/*
 * Runs the configured custom SQL statement for a product category and reads one text label from
 * each result row, taken from the column named by Parameters.SqlField. The labels are wrapped in a
 * CustomKpiOtherException together with the parameters. When the query yields no rows, the method
 * returns null.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.StoreRatings.Repository;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class CustomOtherKpiExceptionCollector : CustomKpiExceptionCollector
    {
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;

        internal CustomOtherKpiExceptionCollector(StoreRatingConfigurationRepository storeRatingConfigurationRepository,
            XmlCustomizationExceptionParameters parameters) : base(parameters)
        {
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            var otherExceptions = new List<string>();
            string sqlStatement = Parameters.SqlStatement;
            string labelField = Parameters.SqlField;

            // No additional parameters are bound. The reader is disposed after the loop, and a
            // null reader is treated like an empty result.
            using (var results = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId, null))
            {
                if (results != null)
                {
                    foreach (DbDataReaderData record in results)
                    {
                        string label = record.GetStringValue(labelField, true);
                        otherExceptions.Add(label);
                    }
                }
            }
            // Returning null rather than an empty exception object tells the caller there is
            // nothing to report.
            if (otherExceptions.Count <= 0)
            {
                return null;
            }

            return new CustomKpiOtherException(otherExceptions, Parameters);
        }
    }
}
