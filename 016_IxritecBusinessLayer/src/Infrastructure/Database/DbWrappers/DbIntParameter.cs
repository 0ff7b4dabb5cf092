/*
 * Passes a nullable int as a native integer parameter. Null stays null, and an omitted value
 * defaults to null.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;

    public class DbIntParameter : DbParameter
    {
        public DbIntParameter(string name, int? value = null)
            : base(name)
        {
            Value = value;
        }

        public int? Value { get; set; }

        public override DbParameterType Type
        {
            get { return DbParameterType.Integer; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateIntParameter(Name, Value);
        }

        /// <summary>
        /// The direct cast requires the provider parameter on a cached command to be an integer
        /// parameter.
        /// </summary>
        public override void TransferValue(IDbParameter dbParameter)
        {
            ((IDbIntParameter)dbParameter).Value = Value;
        }
    }
}
