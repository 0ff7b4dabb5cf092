/*
 * Pairs the raw value given to a Create* factory method with the DbParameter built from it. Name
 * is read from the DbParameter, while Value returns the stored raw value. The internal DbParameter
 * property lets ExternalPricingDatabase unwrap the parameter before execution.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ExternalPricingDbParameter : IExternalPricingDbParameter
    {
        private readonly object _value;
        private readonly DbParameter _parameter;

        internal ExternalPricingDbParameter(object value, DbParameter parameter)
        {
            this._value = value;
            this._parameter = parameter;
        }

        public string Name 
        { 
            get
            {
                return this._parameter.Name;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
        }

        internal DbParameter DbParameter
        {
            get
            {
                return this._parameter;
            }
        }
    }
}
