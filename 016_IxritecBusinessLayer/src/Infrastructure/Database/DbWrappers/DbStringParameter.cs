/*
 * Passes a string as a text parameter, storing an empty string as null and trimming by default.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;

    public class DbStringParameter : DbParameter
    {
        private readonly bool _trim;
        private string _value;

        public DbStringParameter(string name, string value = null, bool trim = true)
            : base(name)
        {
            _trim = trim;
            _value = ReplaceStringEmptyToNullAndTrim(value);
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = ReplaceStringEmptyToNullAndTrim(value);
            }
        }

        public override DbParameterType Type
        {
            get { return DbParameterType.Text; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateTextParameter(Name, Value);
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            ((IDbTextParameter)dbParameter).Value = Value;
        }

        /// <summary>
        /// The empty check runs before the trim, so "  " with trimming on becomes an empty string,
        /// not null, while " abc " becomes "abc". The constructor and the setter both apply this.
        /// </summary>
        private string ReplaceStringEmptyToNullAndTrim(string value)
        {
            string result = value == string.Empty ? null : value;
            if (result != null && _trim)
            {
                result = result.Trim();
            }
            return result;
        }
    }
}
