/*
 * Exposes a business-layer historized customer record through ICustomerInfo. Every name and
 * address property reads straight through to the wrapped object, so nothing is cached or editable
 * here.
 */
namespace Ixritec.ApplicationLayer.Customers
{
    public class HistorizedCustomerData : ICustomerInfo
    {
        readonly BusinessLayer.Customers.HistorizedCustomerData _bHistorizedCustomerData;

        internal HistorizedCustomerData(BusinessLayer.Customers.HistorizedCustomerData _bHistorizedCustomerData)
        {
            this._bHistorizedCustomerData = _bHistorizedCustomerData;
        }
        #region Implementation of ICustomerInfo

        /// <summary>
        /// Comes from GetHashCode, which this class doesn't override, so the identifier follows the
        /// wrapper instance: two wrappers over the same record are not matched by content.
        /// </summary>
        public int UniqueIdentifier => GetHashCode();

        public CustomerInfoType Type => CustomerInfoType.HistorizedCustomerData;

        public string Name => _bHistorizedCustomerData.Name;

        public string Name2 => _bHistorizedCustomerData.Name2;

        public string Name3 => _bHistorizedCustomerData.Name3;

        public string Name4 => _bHistorizedCustomerData.Name4;

        public string Address1 => _bHistorizedCustomerData.Address1;

        public string Address2 => _bHistorizedCustomerData.Address2;

        public string City => _bHistorizedCustomerData.City;

        public string Zip => _bHistorizedCustomerData.Zip;

        public string District => _bHistorizedCustomerData.District;

        public string Country => _bHistorizedCustomerData.Country;

        public string State => _bHistorizedCustomerData.State;

        #endregion
    }
}
