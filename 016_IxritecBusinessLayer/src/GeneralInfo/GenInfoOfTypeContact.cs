/*
 * Holds an answer that points at a customer contact, stored as the contact's internal id in text
 * form. The constructor loads the contact only when the raw answer is not blank and the contact
 * exists, and otherwise leaves it null. Setting Answer throws on read-only items, then writes the
 * id or null and saves.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeContact : GenInfo
    {
        private CustomerContact _answer;

        internal GenInfoOfTypeContact(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            _answer = !string.IsNullOrWhiteSpace(RawAnswer) && CustomerContact.CheckIfExists(int.Parse(RawAnswer)) ? new CustomerContact(int.Parse(RawAnswer)) : null;
        }

        public CustomerContact Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                // Read before the overwrite, so the save is an insert only when there was no
                // previous contact.
                var saveAsInsert = _answer == null;

                _answer = value;
                SetRawAnswer(_answer != null ? _answer.ContactInternalId.ToString() : null);
                Save(saveAsInsert);
            }
        }

        public override GenInfoType Type => GenInfoType.Contact;

        public override bool IsAnswered => Answer != null;
    }
}
