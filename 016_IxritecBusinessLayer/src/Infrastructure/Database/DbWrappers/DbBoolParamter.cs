/*
 * Stores a nullable bool as an integer parameter: true as 1, false as 0, null as null.
 * DbDataReaderData.GetBoolValue reads it back.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using System;
    using DalleZo.Core.Interfaces.Database;

    internal class DbBoolParamter : DbParameter
    {
        private bool? _value;

        internal DbBoolParamter(string name, bool? value)
            : base(name)
        {
            _value = value;
        }

        public bool? Value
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
            get { return DbParameterType.Bool; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateIntParameter(Name, ((Value == null) ? (int?)null : Convert.ToInt32(Value.Value)));
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the provider parameter of this name on a
        /// cached command is not an integer parameter.
        /// </summary>
        public override void TransferValue(IDbParameter dbParameter)
        {
            var sqLiteParamater = (IDbIntParameter)dbParameter;
            sqLiteParamater.Value = ((Value == null) ? (int?)null : Convert.ToInt32(Value.Value));
        }
    }
}
