/*
 * Holds an answer that points at a customer, stored as the customer's internal id in text form.
 * The constructor loads the customer only when the raw answer is not blank and the customer
 * exists, and otherwise leaves it null. Setting Answer throws on read-only items, then writes the
 * id or null and saves.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeCustomer : GenInfo
    {
        private Customer _answer;

        internal GenInfoOfTypeCustomer(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            _answer = !string.IsNullOrWhiteSpace(RawAnswer) && Customer.CheckIfExists(int.Parse(RawAnswer)) ? new Customer(int.Parse(RawAnswer)) : null;
        }

        public Customer Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                // Read before the overwrite, so the save is an insert only when there was no
                // previous customer.
                var saveAsInsert = _answer == null;

                _answer = value;
                SetRawAnswer(_answer != null ? _answer.CustomerInternalId.ToString() : null);
                Save(saveAsInsert);
            }
        }

        public override GenInfoType Type => GenInfoType.Customer;

        public override bool IsAnswered => Answer != null;
    }
}
