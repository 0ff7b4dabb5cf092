/*
 * Sends a nullable date as text holding only the calendar date.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;
    using System;
    using System.Globalization;

    internal class DbDateParameter : DbParameter
    {
        private DateTime? _value;

        internal DbDateParameter(string name, DateTime? value)
            : base(name)
        {
            _value = value;
        }

        public DateTime? Value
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
            get { return DbParameterType.Date; }
        }

        /// <summary>
        /// Transform and TransferValue share one conversion, so new and cached commands get the
        /// same text.
        /// </summary>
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
            // The time of day is dropped. The invariant culture fixes digits and '-' separators,
            // giving ten characters in yyyy-MM-dd form. Null stays null.
            return ((DateTime)Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
