/*
 * Presents the command's SQLite parameter collection through IDbParameterCollection. Reads through
 * the indexers and enumeration wrap the stored library parameters on each access through
 * SQLiteParameter.Wrap, while Add and Remove unwrap the given wrapper back to its library
 * parameter. The Create methods only build a new wrapped parameter; it takes part in the command
 * only once it is passed to Add.
 */
namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DalleZo.Core.Interfaces.Database;

    /// <summary>
    /// Adapts the command's SQLite parameters. Parameters read back from the collection wrap the
    /// stored SQLite parameter, so setting their Value changes what the command binds.
    /// </summary>
    public class SQLiteParameterCollection : IDbParameterCollection
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteParameterCollection _parameters;

        public SQLiteParameterCollection(Ixritec.SQLite.Parameters.SQLiteParameterCollection parameters)
        {
            _parameters = parameters;
        }

        public int Count
        {
            get { return _parameters.Count; }
        }

        public IDbParameter this[int index]
        {
            // Each read builds a new wrapper, so two reads of one index give different objects
            // over the same stored parameter.
            get { return SQLiteParameter.Wrap(_parameters[index]); }
        }

        public IDbParameter this[string parameterName]
        {
            get { return SQLiteParameter.Wrap(_parameters[parameterName]); }
        }

        public void Add(IDbParameter parameter)
        {
            // The parameter must be one of this adapter's wrappers, such as one from a Create
            // method; another IDbParameter implementation throws InvalidCastException, and null
            // throws NullReferenceException.
            _parameters.Add(((SQLiteParameter)parameter).Parameter);
        }

        public void Remove(IDbParameter parameter)
        {
            // Removal passes the unwrapped library parameter, so a wrapper read from an indexer
            // hands over the stored parameter it wraps.
            _parameters.Remove(((SQLiteParameter)parameter).Parameter);
        }

        public IDbInt64Parameter CreateInt64Parameter(string name, long? value)
        {
            return new SQLiteInt64Parameter(new Ixritec.SQLite.Parameters.SQLiteInt64Parameter(name, value));
        }

        public IDbIntParameter CreateIntParameter(string name, int? value)
        {
            return new SQLiteIntParameter(new Ixritec.SQLite.Parameters.SQLiteIntParameter(name, value));
        }

        public IDbTextParameter CreateTextParameter(string name, string value)
        {
            return new SQLiteTextParameter(new Ixritec.SQLite.Parameters.SQLiteTextParameter(name, value));
        }

        public IDbDoubleParameter CreateDoubleParameter(string name, double? value)
        {
            return new SQLiteDoubleParameter(new Ixritec.SQLite.Parameters.SQLiteDoubleParameter(name, value));
        }

        public IDbBlobParameter CreateBlobParameter(string name, byte[] value)
        {
            return new SQLiteBlobParameter(new Ixritec.SQLite.Parameters.SQLiteBlobParameter(name, value));
        }

        public IEnumerator<IDbParameter> GetEnumerator()
        {
            // Select is lazy, so each parameter is wrapped only as the enumeration reaches it.
            return _parameters.Select(SQLiteParameter.Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
