/*
 * A property bag that SqliteCommand reads when binding: only ParameterName and Value affect what
 * reaches SQLite, and the value's runtime type picks the storage class.
 */
using System.Data;
using System.Data.Common;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// A value bound to a statement parameter by name ("@name", ":name" or "$name") or by position.
    /// </summary>
    public class SqliteParameter : DbParameter
    {
        public SqliteParameter()
        {
        }

        public SqliteParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// Defaults to Object, and ResetDbType restores that; binding goes by the runtime type of
        /// Value, not by this setting.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.Object;

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }
}
