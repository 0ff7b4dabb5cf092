/*
 * Sends a nullable decimal as text, so the value passes as decimal digits rather than as a double.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using System;
    using System.Globalization;
    using DalleZo.Core.Interfaces.Database;

    public class DbDecimalParameter : DbParameter
    {
        private decimal? _value;

        /// <summary>
        /// The value defaults to null, so a parameter can be created first and filled later through
        /// Value.
        /// </summary>
        public DbDecimalParameter(string name, decimal? value = null)
            : base(name)
        {
            _value = value;
        }

        public decimal? Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public override DbParameterType Type
        {
            get { return DbParameterType.Decimal; }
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
            // Invariant culture writes '.' as the separator and keeps the decimal's scale, so
            // 12.50m gives "12.50". DbDataReaderData.GetDecimalValue parses this form back.
            return ((decimal)Value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
