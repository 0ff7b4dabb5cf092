/*
 * An editable one-time customer that keeps its own copies of the name and address strings and
 * syncs them with a business-layer one-time customer. The internal constructor loads the copies
 * from the given business object, and the public one starts from a new business object. Edits
 * through the public properties change only the copies until BlOneTimeCustomer is read; that read
 * writes all of them back and returns the business object.
 */
using System.ComponentModel.DataAnnotations;

namespace Ixritec.ApplicationLayer.Customers
{
        public class OneTimeCustomer : ICustomerInfo
        {
            /// <summary>
            /// This is the business object the copies are loaded from and written back to. It is
            /// set only through the private setter of BlOneTimeCustomer.
            /// </summary>
            BusinessLayer.Customers.OneTimeCustomer _oneTimeCustomer;

            /// <summary>
            /// These working copies back the public properties. They can differ from the business
            /// object until BlOneTimeCustomer is next read.
            /// </summary>
            string _name;
            string _name2;
            string _name3;
            string _name4;
            string _address1;
            string _address2;
            string _city;
            string _zip;
            string _district;
            string _country;
            string _state;

            public OneTimeCustomer() : this(new BusinessLayer.Customers.OneTimeCustomer()) { }

            internal OneTimeCustomer(BusinessLayer.Customers.OneTimeCustomer oneTimeCustomer)
            {
                BlOneTimeCustomer = oneTimeCustomer;
            }

            /// <summary>
            /// Reading this property has a side effect: every business-object field is overwritten
            /// with its working copy, nulls included. Any value set directly on the business object
            /// in the meantime is lost.
            /// </summary>
            internal BusinessLayer.Customers.OneTimeCustomer BlOneTimeCustomer
            {
                get
                {
                    _oneTimeCustomer.Name = _name;
                    _oneTimeCustomer.Name2 = _name2;
                    _oneTimeCustomer.Name3 = _name3;
                    _oneTimeCustomer.Name4 = _name4;
                    _oneTimeCustomer.Address1 = _address1;
                    _oneTimeCustomer.Address2 = _address2;
                    _oneTimeCustomer.City = _city;
                    _oneTimeCustomer.Zip = _zip;
                    _oneTimeCustomer.District = _district;
                    _oneTimeCustomer.Country = _country;
                    _oneTimeCustomer.State = _state;

                    return _oneTimeCustomer;
                }
                private set
                {
                    _oneTimeCustomer = value;
                    // Copies every field from the new business object, replacing any edits not yet
                    // written back to the working copies.
                    _name = _oneTimeCustomer.Name;
                    _name2 = _oneTimeCustomer.Name2;
                    _name3 = _oneTimeCustomer.Name3;
                    _name4 = _oneTimeCustomer.Name4;
                    _address1 = _oneTimeCustomer.Address1;
                    _address2 = _oneTimeCustomer.Address2;
                    _city = _oneTimeCustomer.City;
                    _zip = _oneTimeCustomer.Zip;
                    _district = _oneTimeCustomer.District;
                    _country = _oneTimeCustomer.Country;
                    _state = _oneTimeCustomer.State;
                }
            }

            #region ICustomerInfo

            /// <summary>
            /// Comes from GetHashCode, which this class doesn't override, so it identifies the
            /// instance rather than its name and address.
            /// </summary>
            public int UniqueIdentifier => GetHashCode();

            public CustomerInfoType Type => CustomerInfoType.OneTimeCustomer;

            /// <summary>
            /// StringLength takes effect only when a DataAnnotations validator checks the object.
            /// The setters store a string of any length, and null passes the check.
            /// </summary>
            [StringLength(128)]
            public string Name
            {
                get => _name;
                set => _name = value;
            }

            [StringLength(128)]
            public string Name2
            {
                get => _name2;
                set => _name2 = value;
            }

            [StringLength(128)]
            public string Name3
            {
                get => _name3;
                set => _name3 = value;
            }

            [StringLength(128)]
            public string Name4
            {
                get => _name4;
                set => _name4 = value;
            }

            [StringLength(128)]
            public string Address1
            {
                get => _address1;
                set => _address1 = value;
            }

            [StringLength(128)]
            public string Address2
            {
                get => _address2;
                set => _address2 = value;
            }

            [StringLength(128)]
            public string City
            {
                get => _city;
                set => _city = value;
            }

            /// <summary>
            /// Zip allows at most 10 characters, against 128 for the other text fields.
            /// </summary>
            [StringLength(10)]
            public string Zip
            {
                get => _zip;
                set => _zip = value;
            }

            [StringLength(128)]
            public string District
            {
                get => _district;
                set => _district = value;
            }

            [StringLength(128)]
            public string Country
            {
                get => _country;
                set => _country = value;
            }

            [StringLength(128)]
            public string State
            {
                get => _state;
                set => _state = value;
            }

            #endregion
        }
    }
