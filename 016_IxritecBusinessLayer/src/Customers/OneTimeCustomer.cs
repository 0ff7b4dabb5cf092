/*
 * Holds the name and address of a customer entered for one order only, and keeps a linked order
 * draft in step with every edit. Each property setter stores its value first and then calls
 * RefreshOrderDraft. Once SetForOrderDraft has linked a draft, that call asks the draft to check
 * whether it is editable and clears all of its validation results. Validate checks the one
 * mandatory field, Name. CompareTo decides whether a stored Customer has the same eleven name and
 * address fields, treating blank values as equal.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Customers
{
    public class OneTimeCustomer : ICustomerInfo
    {
        private string _name;
        private string _name2;
        private string _name3;
        private string _name4;
        private string _address1;
        private string _address2;
        private string _city;
        private string _zip;
        private string _district;
        private string _country;
        private string _state;

        /// <summary>
        /// Draft told about every field change. It stays null until SetForOrderDraft is called, and
        /// while it is null the setters only store their values.
        /// </summary>
        private OrderDraft _orderDraft;
        
        public CustomerInfoType Type
        {
            // Fixed value: a one-time customer reports this kind whatever its fields hold.
            get { return CustomerInfoType.OneTimeCustomer; }
        }

        /// <summary>
        /// The only field that Validate checks.
        /// </summary>
        [MandatoryField]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RefreshOrderDraft();
            }
        }

        public string Name2
        {
            get { return _name2; }
            set
            {
                _name2 = value;
                RefreshOrderDraft();
            }
        }

        public string Name3
        {
            get { return _name3; }
            set
            {
                _name3 = value;
                RefreshOrderDraft();
            }
        }

        public string Name4
        {
            get { return _name4; }
            set
            {
                _name4 = value;
                RefreshOrderDraft();
            }
        }
        
        public string Address1
        {
            get { return _address1; }
            set
            {
                _address1 = value;
                RefreshOrderDraft();
            }
        }

        public string Address2
        {
            get { return _address2; }
            set
            {
                _address2 = value;
                RefreshOrderDraft();
            }
        }

        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                RefreshOrderDraft();
            }
        }

        public string Zip
        {
            get { return _zip; }
            set
            {
                _zip = value;
                RefreshOrderDraft();
            }
        }

        public string District
        {
            get { return _district; }
            set
            {
                _district = value;
                RefreshOrderDraft();
            }
        }

        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                RefreshOrderDraft();
            }
        }

        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                RefreshOrderDraft();
            }
        }

        /// <summary>
        /// Builds a new result on each call. Only Name is checked: null, empty or whitespace-only
        /// text such as "   " adds one Error entry, which makes Result false. Every other field may
        /// stay empty.
        /// </summary>
        internal OneTimeCustomerValidation Validate()
        {
            var validation = new OneTimeCustomerValidation();

            if (string.IsNullOrWhiteSpace(Name))
            {
                validation.AddFailedValidation(
                    new OneTimeCustomerValidationResult(ValidationResultType.Error, OneTimeCustomerValidationFailure.MandatoryFieldHasNoValue));
            }

            return validation;
        }

        /// <summary>
        /// True only when customer is not null and all eleven field pairs match. Each value goes
        /// through GetPreparedValueForCompare first, so null, "" and "  " count as equal. Non-blank
        /// values are compared exactly and untrimmed, so "Berlin" matches "Berlin" but not "berlin"
        /// or "Berlin ". The first mismatch ends the chain.
        /// </summary>
        internal bool CompareTo(Customer customer)
        {
            var result = false;

            if (customer != null
                && string.Equals(GetPreparedValueForCompare(Name), GetPreparedValueForCompare(customer.Name))
                && string.Equals(GetPreparedValueForCompare(Name2), GetPreparedValueForCompare(customer.Name2))
                && string.Equals(GetPreparedValueForCompare(Name3), GetPreparedValueForCompare(customer.Name3))
                && string.Equals(GetPreparedValueForCompare(Name4), GetPreparedValueForCompare(customer.Name4))
                && string.Equals(GetPreparedValueForCompare(Address1), GetPreparedValueForCompare(customer.Address1))
                && string.Equals(GetPreparedValueForCompare(Address2), GetPreparedValueForCompare(customer.Address2))
                && string.Equals(GetPreparedValueForCompare(City), GetPreparedValueForCompare(customer.City))
                && string.Equals(GetPreparedValueForCompare(Zip), GetPreparedValueForCompare(customer.Zip))
                && string.Equals(GetPreparedValueForCompare(District), GetPreparedValueForCompare(customer.District))
                && string.Equals(GetPreparedValueForCompare(Country), GetPreparedValueForCompare(customer.Country))
                && string.Equals(GetPreparedValueForCompare(State), GetPreparedValueForCompare(customer.State)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Links the draft that later field changes must refresh. Passing null unlinks it.
        /// </summary>
        internal void SetForOrderDraft(OrderDraft orderDraft)
        {
            _orderDraft = orderDraft;
        }
        
        private void RefreshOrderDraft()
        {
            if (_orderDraft != null)
            {
                // By this point the new field value is already stored. The draft checks that it
                // can still be edited, and then all validation computed for the old values is
                // cleared.
                _orderDraft.CheckIfIsEditable();
                _orderDraft.ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Turns null, empty and whitespace-only strings into null and returns any other string
        /// unchanged, so blank fields compare equal in CompareTo.
        /// </summary>
        private string GetPreparedValueForCompare(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            else
            {
                return value;
            }
        }
    }
}
