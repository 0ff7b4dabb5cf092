/*
 * Wraps a business-layer customer contact as an activity contact, tracking whether it is attended
 * through an attending-contact reference and notifying subscribers whenever that reference is set.
 * Equality prefers the internal contact id when both sides have one.
 */
using System;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityContact : CustomerContact
    {
        ActivityAttendingContact _attendingContact;

        /// <summary>
        /// проверяет по contact of contact
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            // An argument that is not an ActivityContact, including null, yields false.
            if (obj is ActivityContact activityContact)
            {
                // Base equality is only the fallback: when both ids are present, the id comparison
                // below replaces it, so contacts with equal ids match even if base equality says
                // otherwise.
                result = base.Equals(obj);
                if (activityContact.BlCustomerContact.ContactInternalId.HasValue)
                {
                    if (this.BlCustomerContact.ContactInternalId.HasValue)
                    {
                        result = activityContact.BlCustomerContact.ContactInternalId == this.BlCustomerContact.ContactInternalId;
                    }
                }

                return result;
            }


            return result;
        }

        public bool EqualsToCustomerContact(Ixritec.ApplicationLayer.Customers.CustomerContact customerContact)
        {
            bool result = false;
            if (customerContact != null)
            {
                // Unlike Equals there is no base fallback, so a missing id on either side gives
                // false.
                if (customerContact.BlCustomerContact.ContactInternalId.HasValue)
                {
                    if (this.BlCustomerContact.ContactInternalId.HasValue)
                    {
                        result = customerContact.BlCustomerContact.ContactInternalId == this.BlCustomerContact.ContactInternalId;
                    }
                }
            }

            return result;
        }

        internal ActivityContact(Ixritec.BusinessLayer.Customers.CustomerContact customerContact)
            : base(customerContact, null)
        {
        }

        public event EventHandler IsAttendedChanged;

        public bool IsAttended =>  AttendingContact!=null;

        public ActivityAttendingContact AttendingContact
        {
            get { return _attendingContact; }
            // Every assignment raises IsAttendedChanged, even when the value is unchanged or
            // IsAttended does not flip.
            internal set { 
                _attendingContact = value;
                this.RaiseOnIsAttendedChangedEvent();
            }
        }

        internal void UpdateAttendingContact(Ixritec.BusinessLayer.Customers.CustomerContact customerContact)
        {
            UpdateCustomerContact(customerContact);
        }

        private void RaiseOnIsAttendedChangedEvent()
        {

            // With no subscribers the event is null, so the check keeps the raise from throwing.
            if (this.IsAttendedChanged != null)
            {
                this.IsAttendedChanged(this, EventArgs.Empty);
            }
        }
    }
}
