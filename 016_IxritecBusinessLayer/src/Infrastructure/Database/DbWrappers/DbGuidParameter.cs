/*
 * Sends a non-nullable Guid to the provider as a text parameter.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using System;
    using DalleZo.Core.Interfaces.Database;

    public class DbGuidParameter : DbParameter
    {
        private Guid _value;

        public DbGuidParameter(string name, Guid value)
            : base(name)
        {
            _value = value;
        }

        public Guid Value 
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
            get { return DbParameterType.Guid; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            // ToString() gives the 36-character form: 32 lowercase hex digits in 8-4-4-4-12 groups
            // joined by hyphens. DbDataReaderData.GetGuidValue reads this back.
            return collection.CreateTextParameter(Name, Value.ToString());
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            ((IDbTextParameter)dbParameter).Value = Value.ToString();
        }
    }
}
