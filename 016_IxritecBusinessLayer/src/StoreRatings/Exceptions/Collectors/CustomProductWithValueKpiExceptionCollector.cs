/*
 * Runs the configured custom SQL with extra caller-supplied parameters and pairs each existing
 * product from the result with a value and a target. Both are read from optional columns. The two
 * strings replace the %value% and %target% placeholders in Parameters.ValueFieldMessage to build a
 * display label. The raw value, the label and the target are stored together in a FormattedValue.
 * The pairs are returned as a CustomKpiProductWithValueException, or null when no existing product
 * is found.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Repository;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class CustomProductWithValueKpiExceptionCollector : CustomKpiExceptionCollector
    {
        #region Constants

        /// <summary>
        /// These placeholders are replaced in ValueFieldMessage by GetFormattedLabelValue.
        /// string.Replace matches them ordinally, so the case must be exact.
        /// </summary>
        public const string ValueMacro = "%value%";
        public const string TargetMacro = "%target%";

        #endregion
        
        /// <summary>
        /// Bound to the custom SQL in addition to the product category.
        /// </summary>
        private readonly List<DbParameter> _additionalParameters;
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;

        internal CustomProductWithValueKpiExceptionCollector(StoreRatingConfigurationRepository storeRatingConfigurationRepository,
            XmlCustomizationExceptionParameters parameters, 
            List<DbParameter> additionalParameters) : base(parameters)
        {
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;
            _additionalParameters = additionalParameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Tuple<Product, FormattedValue>> productExceptions = new List<Tuple<Product, FormattedValue>>();
            string sqlStatement = Parameters.SqlStatement;
            string productIdField = Parameters.SqlField;
            string sqlValueField = Parameters.SqlValueField;
            string sqlTargetField = Parameters.SqlTargetField;

            using (var results = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId, _additionalParameters))
            {
                if (results != null)
                {
                    foreach (DbDataReaderData record in results)
                    {
                        // A null id becomes 0 and is then filtered out by CheckIfExists if no
                        // product has that id.
                        int productId = record.GetIntValue(productIdField).GetValueOrDefault();
                        string productValue = null;
                        string targetValue = null;
                        // The value column is optional. With no column configured, productValue
                        // stays null, while a configured column holding null yields an empty
                        // string.
                        if (!string.IsNullOrEmpty(sqlValueField))
                        {
                            productValue = record.GetStringValue(sqlValueField, true) ?? string.Empty;
                        }

                        // A whitespace-only SqlTargetField counts as not configured.
                        // SqlValueField, by contrast, is skipped only when it is null or empty.
                        if (!string.IsNullOrWhiteSpace(sqlTargetField))
                        {
                            targetValue = record.GetStringValue(sqlTargetField, true) ?? string.Empty;
                        }

                        // Both columns are read before the existence check, so rows for missing
                        // products are read and then dropped.
                        if (Product.CheckIfExists(productId))
                        {
                            Product product = new Product(productId);
                            string formattedValue = GetFormattedLabelValue(productValue, targetValue);
                            productExceptions.Add(new Tuple<Product, FormattedValue>(product, new FormattedValue(productValue, formattedValue, targetValue)));
                        }
                    }
                }
            }
            if (productExceptions.Count <= 0)
            {
                return null;
            }

            return new CustomKpiProductWithValueException(productExceptions, Parameters);
        }

        /// <summary>
        /// Returns an empty string when no message template is configured. Otherwise each
        /// placeholder is replaced by its value or removed. For example, the template "%value% of
        /// %target%" with value "3" and target "" becomes "3 of %target%" and then "3 of ".
        /// </summary>
        private string GetFormattedLabelValue(string originalValue, string targetValue)
        {
            string formattedValue = string.Empty;
            if (!string.IsNullOrEmpty(Parameters.ValueFieldMessage))
            {
                // A blank value still removes the placeholder instead of inserting whitespace, so
                // no macro text is left in the label.
                if (!string.IsNullOrWhiteSpace(originalValue))
                {
                    formattedValue = Parameters.ValueFieldMessage.Replace(ValueMacro, originalValue);
                }
                else
                {
                    formattedValue = Parameters.ValueFieldMessage.Replace(ValueMacro, string.Empty );
                }
                if (!string.IsNullOrWhiteSpace(targetValue))
                {
                    formattedValue = formattedValue.Replace(TargetMacro, targetValue);
                }
                else
                {
                    formattedValue = formattedValue.Replace(TargetMacro, string.Empty);
                }
            }

            return formattedValue;
        }
    }
}
