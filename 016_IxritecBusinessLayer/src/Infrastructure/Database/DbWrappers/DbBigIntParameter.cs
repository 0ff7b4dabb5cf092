/*
 * Sends a nullable 64-bit integer to the provider as a text parameter rather than a numeric one.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using System;
    using System.Globalization;
    using DalleZo.Core.Interfaces.Database;

    public class DbBigIntParameter : DbParameter
    {
        private long? _value;

        public DbBigIntParameter(string name, long? value)
            : base(name)
        {
            _value = value;
        }

        public long? Value 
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
            get { return DbParameterType.BigInt; }
        }

        /// <summary>
        /// Transform (new command) and TransferValue (cached command) both use
        /// ConvertValueToString, so both paths send the same text.
        /// </summary>
        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateTextParameter(Name, ConvertValueToString());
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            ((IDbTextParameter)dbParameter).Value = ConvertValueToString();
        }

        /// <summary>
        /// Invariant culture gives plain digits with a leading '-' when negative, so -42 gives
        /// "-42". Null stays null. DbDataReaderData.GetBigIntValue parses this form back.
        /// </summary>
        private string ConvertValueToString()
        {
            if (Value == null)
            {
                return null;
            }
            return ((long)Value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
