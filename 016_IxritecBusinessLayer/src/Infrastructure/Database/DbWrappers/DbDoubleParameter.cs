/*
 * Passes a nullable double as a native double parameter, unlike the decimal and big-integer
 * wrappers, which send text.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;

    public class DbDoubleParameter : DbParameter
    {
        private double? _value;

        public DbDoubleParameter(string name, double? value)
            : base(name)
        {
            _value = value;
        }

        public double? Value 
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
            get { return DbParameterType.Double; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateDoubleParameter(Name, Value);
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            // as yields null for a provider parameter of another kind, so the assignment then
            // throws NullReferenceException.
            var doubleParameter = dbParameter as IDbDoubleParameter;
            doubleParameter.Value = Value;
        }
    }
}
