/*
 * Carries a byte array to the provider as a native blob parameter. When emptyToNull is true, which
 * is the default, the Value setter stores an empty array as null.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;

    internal class DbBlobParamter : DbParameter
    {
        private readonly bool _emptyToNull;
        private byte[] _value;

        internal DbBlobParamter(string name, byte[] value, bool emptyToNull = true)
            : base(name)
        {
            _emptyToNull = emptyToNull;
            _value = value;
        }

        public byte[] Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = ReplaceBlobEmptyToNull(value);
            }
        }

        public override DbParameterType Type
        {
            get { return DbParameterType.Blob; }
        }

        public override IDbParameter Transform(IDbParameterCollection collection)
        {
            return collection.CreateBlobParameter(Name, Value);
        }

        public override void TransferValue(IDbParameter dbParameter)
        {
            // as yields null for a provider parameter of another kind, so the next line then
            // throws NullReferenceException.
            var bsDbParameter = (dbParameter as IDbBlobParameter);
            bsDbParameter.Value = Value;
        }

        /// <summary>
        /// With emptyToNull true, new byte[0] becomes null. A null array stays null, and a
        /// non-empty array is kept as the same instance.
        /// </summary>
        private byte[] ReplaceBlobEmptyToNull(byte[] value)
        {
            byte[] result = value;
            if (result != null && _emptyToNull)
            {
                result = result.Length != 0 ? result : null;
            }
            return result;
        }
    }
}
