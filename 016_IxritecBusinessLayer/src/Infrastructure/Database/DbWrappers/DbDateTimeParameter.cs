// ReSharper disable once CheckNamespace

namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using System;
    using System.Globalization;
    using DalleZo.Core.Interfaces.Database;

    /// <summary>
    /// Sends a nullable date and time as text, using one conversion for both new commands
    /// (Transform) and cached commands (TransferValue).
    /// </summary>
    public class DbDateTimeParameter : DbParameter
    {
        private DateTime? _value;

        public DbDateTimeParameter(string name, DateTime? value)
            : base(name)
        {
            _value = value;
        }

        public DateTime? Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override DbParameterType Type
        {
            get { return DbParameterType.DateTime; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateTextParameter(Name, ConvertValueToString());
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            ((IDbTextParameter)dbParameter).Value = ConvertValueToString();
        }

        private string ConvertValueToString()
        {
            if (Value == null)
            {
                return null;
            }
            // Uses a 24-hour clock with seconds and drops fractions of a second. zzz appends the
            // local time zone's UTC offset as +hh:mm or -hh:mm. Null stays null.
            return ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }
}
