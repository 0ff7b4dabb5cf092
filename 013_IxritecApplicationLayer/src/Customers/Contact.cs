/*
 * Presents a business-layer contact to callers. Phone, mobile, fax and email are read through from
 * the wrapped object on each access, while the display name is computed once at construction.
 * IsAlreadyAdded and IsReadOnly can be set only from within this assembly.
 */
using Ixritec.ApplicationLayer.Core.Text;
using _Contact = Ixritec.BusinessLayer.Customers.Contact;

namespace Ixritec.ApplicationLayer.Customers
{
    public class Contact
    {
        private readonly _Contact _contact;

        internal Contact(_Contact contact, BusinessLayer.Customers.CustomerContact customerContact)
        {
            _contact = contact;
            // Name is built from the surname and then the given name with a ", " separator and is
            // never recomputed, so later changes to customerContact don't show here.
            Name = TextFormater.ShortName(customerContact.Surname, customerContact.Name, ", ");
        }

        internal Contact(_Contact contact, BusinessLayer.Customers.Customer customer)
        {
            _contact = contact;
            Name = TextFormater.ShortName(customer.Name, customer.Name2, ", ");
        }

        public string Name { get; private set; }
        public bool IsAlreadyAdded { get; internal set; }
        public bool IsReadOnly { get; internal set; }

        public string Phone
        {
            get { return _contact.Phone; }
        }

        public string Mobile
        {
            get { return _contact.Mobile; }
        }

        public string Fax
        {
            get { return _contact.Fax; }
        }

        public string Email
        {
            get { return _contact.Email; }
        }

        internal _Contact BlContact
        {
            get { return _contact; }
        }
    }
}
