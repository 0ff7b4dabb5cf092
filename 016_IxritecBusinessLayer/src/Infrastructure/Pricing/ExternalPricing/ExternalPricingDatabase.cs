/*
 * Implements the external-pricing database interface by passing each call on to
 * DatabaseContext.Current.Database, which is looked up again on every call. Parameters are made by
 * the Create* methods, which wrap an internal DbParameter together with the raw value. ToDbParams
 * unwraps them again before a statement runs. Query results come back wrapped in reader types that
 * only expose the external-pricing interfaces.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ExternalPricingDatabase : IExternalPricingDatabase
    {
        public void ExecuteNonQuery(string statement, params IExternalPricingDbParameter[] parameters)
        {
            var dbParams = this.ToDbParams(parameters);
            DatabaseContext.Current.Database.ExecuteNonQuery(statement, false, dbParams);
        }

        /// <summary>
        /// The action runs inside the transaction handling of the current database.
        /// </summary>
        public void ExecuteWithinTransaction(System.Action action)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(action);
        }

        public IExternalPricingDbDataReader ExecuteQuery(string statement, params IExternalPricingDbParameter[] parameters)
        {
            var dbParams = this.ToDbParams(parameters);
            var query = DatabaseContext.Current.Database.ExecuteQuery(statement, false, dbParams);
            // The returned reader wraps the underlying query result; disposing it disposes that
            // result.
            return new ExternalPricingDbDataReader(query);
        }

        public TValue ExecuteScalar<TValue>(string statement, params IExternalPricingDbParameter[] parameters)
        {
            var dbParams = this.ToDbParams(parameters);
            return DatabaseContext.Current.Database.ExecuteScalar<TValue>(statement, false, dbParams);
        }

        public IExternalPricingDbDataReaderRow ExecuteQueryTopOne(string statement, params IExternalPricingDbParameter[] parameters)
        {
            var dbParams = this.ToDbParams(parameters);
            var query = DatabaseContext.Current.Database.ExecuteQueryTopOne(statement, false, dbParams);
            // Wraps the single-row result; the wrapper's Dispose passes through to that row.
            return new ExternalPricingDbDataReaderRow(query);
        }

        public IExternalPricingDbParameter CreateDbStringParameter(string name, string value)
        {
            var param = new DbStringParameter(name, value, true);
            // Keeps the raw value next to the built parameter, so the Value property returns
            // exactly what the caller passed in.
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbIntParameter(string name, int? value)
        {
            var param = new DbIntParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbGuidParameter(string name, System.Guid value)
        {
            var param = new DbGuidParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbDoubleParameter(string name, double? value)
        {
            var param = new DbDoubleParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbDecimalParameter(string name, decimal? value)
        {
            var param = new DbDecimalParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbDateTimeParameter(string name, System.DateTime? value)
        {
            var param = new DbDateTimeParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbDateParameter(string name, System.DateTime? value)
        {
            var param = new DbDateParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbBoolParameter(string name, bool? value)
        {
            var param = new DbBoolParamter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbBlobParameter(string name, byte[] value)
        {
            var param = new DbBlobParamter(name, value, true);
            return new ExternalPricingDbParameter(value, param);
        }

        public IExternalPricingDbParameter CreateDbBigIntParameter(string name, long? value)
        {
            var param = new DbBigIntParameter(name, value);
            return new ExternalPricingDbParameter(value, param);
        }

        /// <summary>
        /// Accepts only parameters made by this class's Create* methods. Any other implementation
        /// fails the cast with InvalidCastException, and a null element raises
        /// NullReferenceException. An empty argument list gives an empty array.
        /// </summary>
        private DbParameter[] ToDbParams(IExternalPricingDbParameter[] externalPricingDbParameters)
        {
            var parameterList = new List<DbParameter>();
            foreach (var parameter in externalPricingDbParameters)
            {
                parameterList.Add(((ExternalPricingDbParameter)parameter).DbParameter);
            }

            return parameterList.ToArray();
        }
    }
}
