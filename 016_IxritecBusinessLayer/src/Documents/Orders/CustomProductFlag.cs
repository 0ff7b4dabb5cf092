/*
 * Holds a configured product flag whose active state is computed once, in the constructor, by
 * running the configured SQL for the product and reading the named boolean column.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class CustomProductFlag
    {
        /// <summary>
        /// The text and id are copied as given. IsActive is not refreshed afterwards, so a new
        /// instance is needed to see changed data.
        /// </summary>
        internal CustomProductFlag(Order order, Product product, string extensionId,
            string text, string sqlStatement, string sqlField)
        {
            using (var result = order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(sqlStatement, product.ProductInternalId, null, Array.Empty<Infrastructure.Database.DbWrappers.DbParameter>()))
            {
                // False when the statement returns no row. A null column also
                // yields false.
                IsActive = result != null && result.GetBoolValue(sqlField) == true;
            }

            ExtensionId = extensionId;
            Text = text;
        }

        public string Text { get; internal set; }

        public bool IsActive { get; internal set; }

        public string ExtensionId { get; internal set; }
    }
}
