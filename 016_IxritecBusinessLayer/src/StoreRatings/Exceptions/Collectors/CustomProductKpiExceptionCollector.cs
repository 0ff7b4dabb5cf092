/*
 * Runs the configured custom SQL for a product category and reads a product id from the column
 * named by Parameters.SqlField in each row. Only ids that match an existing product are kept.
 * Those products go into a CustomKpiProductException along with the parameters. When there are no
 * rows, or no row names an existing product, the method returns null.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Repository;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class CustomProductKpiExceptionCollector : CustomKpiExceptionCollector
    {
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;

        internal CustomProductKpiExceptionCollector(StoreRatingConfigurationRepository storeRatingConfigurationRepository,
            XmlCustomizationExceptionParameters parameters) : base(parameters)
        {
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Product> productExceptions = new List<Product>();
            string sqlStatement = Parameters.SqlStatement;
            string productIdField = Parameters.SqlField;

            // Only the SQL text and the category are passed; unlike the with-value collector, no
            // extra parameters are bound.
            using (var results = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId, null))
            {
                if (results != null)
                {
                    foreach (DbDataReaderData record in results)
                    {
                        // A null id becomes 0, and CheckIfExists then decides whether the row is
                        // kept. Ids without a product are skipped silently, so the Product
                        // constructor only runs for existing ones.
                        int productId = record.GetIntValue(productIdField).GetValueOrDefault();
                        if (Product.CheckIfExists(productId))
                        {
                            Product product = new Product(productId);
                            productExceptions.Add(product);
                        }
                    }
                }
            }
            // Returning null tells the caller there is nothing to report for this category.
            if (productExceptions.Count <= 0)
            {
                return null;
            }

            return new CustomKpiProductException(productExceptions, Parameters);
        }
    }
}
