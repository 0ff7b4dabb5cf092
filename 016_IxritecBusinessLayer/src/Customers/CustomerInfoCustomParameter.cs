/*
 * Runs a SQL statement taken from XML configuration, with the user's and the customer's internal
 * ids bound as parameters, and returns one named column of the first result row as a string. A
 * missing row or any exception during the query gives null.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerInfoCustomParameter : CustomerInfoParameter
    {
        /// <summary>
        /// The configured SQL statement must use these names to pick up the bound ids.
        /// </summary>
        private const string CustomizationParameterUserInternalId = "@UserInternalId";
        private const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";

        internal CustomerInfoCustomParameter(string macroId, CustomerInfoParameterType type, XmlConfigurationSqlParameters xmlConfigurationSqlParameters) : base(macroId, type)
        {
            _xmlConfigurationSqlParameters = xmlConfigurationSqlParameters;
        }

        private readonly XmlConfigurationSqlParameters _xmlConfigurationSqlParameters;

        public string GetCustomValue(User user, Customer customer)
        {
            return GetResultCustomSqlStatement(_xmlConfigurationSqlParameters.SqlStatement, _xmlConfigurationSqlParameters.SqlField, customer, user);
        }

        private string GetResultCustomSqlStatement(string sqlStatement, string fieldName, Customer customer, User user)
        {
            string value = null;

            // Every exception is swallowed, so a query failure, a null user or a null customer all
            // return null, like a missing row.
            try
            {
                using DbDataReaderRow customDataReaderRow = DatabaseContext.Current.Database.
                    ExecuteQueryTopOne(sqlStatement, true, new DbIntParameter(CustomizationParameterUserInternalId, user.UserInternalId),
                              new DbIntParameter(CustomizationParameterCustomerInternalId, customer.CustomerInternalId));
                // An empty result gives a null row and leaves the value null.
                if (customDataReaderRow != null)
                {
                    value = customDataReaderRow.GetStringValue(fieldName);
                }
            }
            catch (Exception)
            {
                value = null;
            }

            return value;
        }
    }
}
