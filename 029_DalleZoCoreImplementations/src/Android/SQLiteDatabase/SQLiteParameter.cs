/*
 * Wraps the SQLite library's typed parameters in the shared IDbParameter interfaces. The abstract
 * base keeps the wrapped parameter for Name, Type and unwrapping, and each subclass keeps the same
 * object under its own type so that Value passes straight through to it. Wrap picks the subclass
 * for a library parameter read back from a collection, and it makes a new wrapper on every call.
 */
namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using DalleZo.Core.Interfaces.Database;

    /// <summary>
    /// Adapts one SQLite parameter; Value reads and writes the wrapped parameter's value.
    /// </summary>
    public abstract class SQLiteParameter : IDbParameter
    {
        /// <summary>
        /// The subclass passes the same object it keeps typed, so the base and the subclass always
        /// refer to one wrapped parameter.
        /// </summary>
        protected SQLiteParameter(Ixritec.SQLite.Parameters.SQLiteParameter parameter)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// The collection adapter unwraps parameters through this on Add and Remove; it is set only
        /// in the constructor.
        /// </summary>
        internal Ixritec.SQLite.Parameters.SQLiteParameter Parameter { get; private set; }

        public string Name
        {
            get { return Parameter.Name; }
        }

        public DbColumnType Type
        {
            // A plain numeric cast: the wrapped type's value is taken as the DbColumnType member
            // with the same number.
            get { return (DbColumnType)Parameter.Type; }
        }

        internal static IDbParameter Wrap(Ixritec.SQLite.Parameters.SQLiteParameter parameter)
        {
            // Cases are tested top to bottom, so the first case the parameter's runtime type
            // matches decides the wrapper; a null parameter stays null.
            switch (parameter)
            {
                case null:
                    return null;
                case Ixritec.SQLite.Parameters.SQLiteInt64Parameter int64Parameter:
                    return new SQLiteInt64Parameter(int64Parameter);
                case Ixritec.SQLite.Parameters.SQLiteIntParameter intParameter:
                    return new SQLiteIntParameter(intParameter);
                case Ixritec.SQLite.Parameters.SQLiteTextParameter textParameter:
                    return new SQLiteTextParameter(textParameter);
                case Ixritec.SQLite.Parameters.SQLiteDoubleParameter doubleParameter:
                    return new SQLiteDoubleParameter(doubleParameter);
                // Any other type is cast to the blob parameter, so a parameter of none of the
                // listed types throws InvalidCastException here.
                default:
                    return new SQLiteBlobParameter((Ixritec.SQLite.Parameters.SQLiteBlobParameter)parameter);
            }
        }
    }

    public class SQLiteIntParameter : SQLiteParameter, IDbIntParameter
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteIntParameter _parameter;

        public SQLiteIntParameter(Ixritec.SQLite.Parameters.SQLiteIntParameter parameter)
            : base(parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Reads and writes go to the wrapped parameter, so a wrapper got from the collection's
        /// indexer changes the value the command binds.
        /// </summary>
        public int? Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }

    public class SQLiteInt64Parameter : SQLiteParameter, IDbInt64Parameter
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteInt64Parameter _parameter;

        public SQLiteInt64Parameter(Ixritec.SQLite.Parameters.SQLiteInt64Parameter parameter)
            : base(parameter)
        {
            _parameter = parameter;
        }

        public long? Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }

    public class SQLiteTextParameter : SQLiteParameter, IDbTextParameter
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteTextParameter _parameter;

        public SQLiteTextParameter(Ixritec.SQLite.Parameters.SQLiteTextParameter parameter)
            : base(parameter)
        {
            _parameter = parameter;
        }

        public string Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }

    public class SQLiteDoubleParameter : SQLiteParameter, IDbDoubleParameter
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteDoubleParameter _parameter;

        public SQLiteDoubleParameter(Ixritec.SQLite.Parameters.SQLiteDoubleParameter parameter)
            : base(parameter)
        {
            _parameter = parameter;
        }

        public double? Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }

    public class SQLiteBlobParameter : SQLiteParameter, IDbBlobParameter
    {
        private readonly Ixritec.SQLite.Parameters.SQLiteBlobParameter _parameter;

        public SQLiteBlobParameter(Ixritec.SQLite.Parameters.SQLiteBlobParameter parameter)
            : base(parameter)
        {
            _parameter = parameter;
        }

        public byte[] Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }
}
