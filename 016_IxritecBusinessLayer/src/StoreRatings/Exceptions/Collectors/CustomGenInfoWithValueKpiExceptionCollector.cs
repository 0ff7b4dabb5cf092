namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    using System;
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.StoreRatings.Repository;

    /// <summary>
    /// Collects the gen infos as custom kpi exception (including values)
    /// </summary>
    internal class CustomGenInfoWithValueKpiExceptionCollector : CustomKpiExceptionCollector
    {
        /// <summary>
        /// Value macro replacer for gen info value
        /// </summary>
        public const string ValueMacro = "%value%";

        /// <summary>
        /// Value macro replacer for additional gen info target
        /// </summary>
        public const string TargetMacro = "%target%";

        /// <summary>
        /// collector parameters to be used for sql statement
        /// </summary>
        private readonly List<DbParameter> _additionalParameters;

        /// <summary>
        /// repository used to execute custom sql statement
        /// </summary>
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;

        /// <summary>
        /// factory used to create gen info definitions
        /// </summary>
        private readonly GenInfoDefinitionFactory _genInfoDefinitionFactory;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomGenInfoWithValueKpiExceptionCollector" /> class.
        /// </summary>
        /// <param name="storeRatingConfigurationRepository">repository used to execute custom sql statement</param>
        /// <param name="parameters">configuration parameters for exception cutomization</param>
        /// <param name="additionalParameters">collector parameters to be used for sql statement</param>
        internal CustomGenInfoWithValueKpiExceptionCollector(StoreRatingConfigurationRepository storeRatingConfigurationRepository, XmlCustomizationExceptionParameters parameters, List<DbParameter> additionalParameters)
            : base(parameters)
        {
            _storeRatingConfigurationRepository = storeRatingConfigurationRepository;
            _additionalParameters = additionalParameters;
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
            // Each general info is paired with its raw value, its formatted label and its target.
            var exceptionGenInfos = new List<Tuple<GenInfoDefinition, FormattedValue>>();
            var sqlStatement = Parameters.SqlStatement;
            var sqlField = Parameters.SqlField;
            var sqlValueField = Parameters.SqlValueField;
            var sqlTargetField = Parameters.SqlTargetField;
            // The collector's extra parameters are passed to the configured statement on top of
            // the category ID.
            using (var exceptionGenInfosReader = _storeRatingConfigurationRepository.GetResultCustomSqlStatementAsDbDataReader(sqlStatement, productCategoryId,  _additionalParameters))
            {
                if (exceptionGenInfosReader != null)
                    foreach (var exceptionLocationsData in exceptionGenInfosReader)
                    {
                        var sqlFieldValue = exceptionLocationsData.GetStringValue(sqlField, true);

                        string originalValue = null;
                        string targetValue = null;
                        // A value is read only when a value column is configured. Otherwise it
                        // stays null, and a missing database value becomes an empty string.
                        if (!string.IsNullOrEmpty(sqlValueField))
                        {
                            originalValue = exceptionLocationsData.GetStringValue(sqlValueField, true) ?? string.Empty;     
                        }

                        // The target column is checked with IsNullOrWhiteSpace, so a
                        // whitespace-only name counts as no target.
                        if (!string.IsNullOrWhiteSpace(sqlTargetField))
                        {
                            targetValue = exceptionLocationsData.GetStringValue(sqlTargetField, true) ?? string.Empty;
                        }

                        // Rows whose field does not match a known definition are skipped, and
                        // their value and target are ignored.
                        var genInfo = GenInfoDefinition.GetIfExists(sqlFieldValue);
                        if (genInfo != null)
                        {
                            var genInfoDefinition = _genInfoDefinitionFactory.CreateGenInfo(genInfo.Value);
                            // The label is built even when no message is configured, in which case
                            // it is empty.
                            var labelValue = GetFormattedLabelValue(originalValue, targetValue);
                            exceptionGenInfos.Add(
                                new Tuple<GenInfoDefinition, FormattedValue>(genInfoDefinition, new FormattedValue(originalValue, labelValue, targetValue)));
                        }
                    }
            }

            // Null means no configured general info matched.
            return exceptionGenInfos.Count > 0 ? new CustomKpiGenInfoWithValueException(exceptionGenInfos,Parameters) : null;
        }

        /// <summary>
        /// Gets the formatted label value based on original value (used within specified customization)
        /// </summary>
        /// <param name="originalValue">gen info original value</param>
        /// <param name="targetValue">gen info target value</param>
        /// <returns>gen info label value</returns>
        private string GetFormattedLabelValue(string originalValue, string targetValue)
        {
            // With no ValueFieldMessage the label is the empty string.
            string formattedValue = string.Empty;
            if (!string.IsNullOrEmpty(Parameters.ValueFieldMessage))
            {
               
                if (!string.IsNullOrWhiteSpace(originalValue))
                {
                    // For example, a message "%value% of %target%" with value 3 and target 5 gives
                    // "3 of 5".
                    formattedValue = Parameters.ValueFieldMessage.Replace(ValueMacro, originalValue);
                }
                else
                {
                    // A blank value removes the placeholder rather than leaving "%value%" in the
                    // text.
                    formattedValue = Parameters.ValueFieldMessage.Replace(ValueMacro, string.Empty);
                }
                if (!string.IsNullOrWhiteSpace(targetValue))
                {
                    formattedValue = formattedValue.Replace(TargetMacro, targetValue);
                }
                else
                {
                    // A blank target likewise removes "%target%", so a message never shows a raw
                    // macro.
                    formattedValue = formattedValue.Replace(TargetMacro, string.Empty);
                }

            }

            return formattedValue;
        }
    }
}
