/*
 * Database and logging abstractions handed to external pricing code. Callers build typed
 * parameters with the CreateDb… factories and pass them to ExecuteNonQuery, ExecuteScalar,
 * ExecuteQuery or ExecuteQueryTopOne. They then read values through the
 * IExternalPricingDbDataReaderData getters by column name. IExternalPricingLogger offers one
 * method per severity, each taking a message and params arguments.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    public interface IExternalPricingDatabase
    {
        /// <summary>
        /// Each parameter carries its own Name and Value, so build them with the factory methods
        /// below, not by hand.
        /// </summary>
        void ExecuteNonQuery(string statement, params IExternalPricingDbParameter[] parameters);

        /// <summary>
        /// No begin, commit or rollback members exist; the transactional work is passed in as an
        /// Action.
        /// </summary>
        void ExecuteWithinTransaction(Action action);

        /// <summary>
        /// Returns an enumerable reader; iterate it with foreach inside a using block.
        /// </summary>
        IExternalPricingDbDataReader ExecuteQuery(string statement, params IExternalPricingDbParameter[] parameters);

        /// <summary>
        /// The caller picks TValue, for example ExecuteScalar&lt;int&gt; for a single count.
        /// </summary>
        TValue ExecuteScalar<TValue>(string statement, params IExternalPricingDbParameter[] parameters);

        /// <summary>
        /// Returns one row's data directly instead of an enumerable, for queries expecting a single
        /// result.
        /// </summary>
        IExternalPricingDbDataReaderRow ExecuteQueryTopOne(string statement, params IExternalPricingDbParameter[] parameters);

        /// <summary>
        /// String parameter factory. The int, double, decimal, date, bool and bigint factories take
        /// nullable values, so callers can pass null; the Guid factory does not.
        /// </summary>
        IExternalPricingDbParameter CreateDbStringParameter(string name, string value);

        IExternalPricingDbParameter CreateDbIntParameter(string name, int? value);

        IExternalPricingDbParameter CreateDbGuidParameter(string name, Guid value);

        IExternalPricingDbParameter CreateDbDoubleParameter(string name, double? value);

        IExternalPricingDbParameter CreateDbDecimalParameter(string name, decimal? value);

        IExternalPricingDbParameter CreateDbDateTimeParameter(string name, DateTime? value);

        /// <summary>
        /// Same DateTime? argument as the DateTime factory; the method chosen, not the argument
        /// type, selects the parameter kind.
        /// </summary>
        IExternalPricingDbParameter CreateDbDateParameter(string name, DateTime? value);

        IExternalPricingDbParameter CreateDbBoolParameter(string name, bool? value);

        IExternalPricingDbParameter CreateDbBlobParameter(string name, byte[] value);

        IExternalPricingDbParameter CreateDbBigIntParameter(string name, long? value);
    }

    /// <summary>
    /// Typed getters for the current row by column name; the int, bigint, date, bool, decimal and
    /// double getters return nullables.
    /// </summary>
    public interface IExternalPricingDbDataReaderData
    {
        int? GetIntValue(string columnName);

        long? GetBigIntValue(string columnName);

        DateTime? GetDateTimeValue(string columnName);

        bool? GetBoolValue(string columnName);

        /// <summary>
        /// trim defaults to true; pass false to get the stored text unaltered.
        /// </summary>
        string GetStringValue(string columnName, bool trim = true);

        decimal? GetDecimalValue(string columnName);

        double? GetDoubleValue(string columnName);

        /// <summary>
        /// Returns a non-nullable Guid, unlike the other value getters.
        /// </summary>
        Guid GetGuidValue(string columnName);

        /// <summary>
        /// emptyToNull defaults to true; pass false to keep an empty array distinct from null.
        /// </summary>
        byte[] GetBlobValue(string columnName, bool emptyToNull = true);

        /// <summary>
        /// Reads the first value of the row as TValue without naming a column.
        /// </summary>
        TValue GetFirstValue<TValue>();

        /// <summary>
        /// Lists the row's column names, for example to check that a column exists before reading
        /// it.
        /// </summary>
        IEnumerable<string> GetAllColumnNames();

    }

    /// <summary>
    /// Rows of a query, read while enumerated; disposing it releases the reader.
    /// </summary>
    public interface IExternalPricingDbDataReader : IEnumerable<IExternalPricingDbDataReaderData>, IDisposable
    {
    }

    /// <summary>
    /// The single row of ExecuteQueryTopOne; it must be disposed.
    /// </summary>
    public interface IExternalPricingDbDataReaderRow : IExternalPricingDbDataReaderData, IDisposable
    {
    }

    /// <summary>
    /// Name-and-value pair produced by the CreateDb factories; Value is typed as object.
    /// </summary>
    public interface IExternalPricingDbParameter
    {
        string Name { get; }

        object Value { get; }
    }

    /// <summary>
    /// Nine logging methods, one per severity, each taking a message and params arguments.
    /// </summary>
    public interface IExternalPricingLogger
    {
        void LogAlert(string message, params object[] args);

        void LogCritical(string message, params object[] args);

        void LogDebug(string message, params object[] args);

        void LogError(string message, params object[] args);

        void LogFatal(string message, params object[] args);

        void LogInfo(string message, params object[] args);

        void LogNotice(string message, params object[] args);

        void LogTrace(string message, params object[] args);

        void LogWarning(string message, params object[] args);
    }
}
