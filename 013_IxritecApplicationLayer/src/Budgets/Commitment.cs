/*
 * Abstract base for commitment views, with each subclass supplying Amount and Note. Create picks
 * the subclass from the business-layer status and casts the business object to the type that
 * matches that status.
 */
using System;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Budgets
{
    public abstract class Commitment
    {
        /// <summary>
        /// Protected and never set in this class, so it stays null unless a subclass assigns it.
        /// </summary>
        protected Budget _budget;
        private readonly Ixritec.BusinessLayer.Budgets.Commitment _commitment;

        public abstract decimal Amount { get; }
        public abstract string Note { get; }

        protected Commitment(BusinessLayer.Budgets.Commitment commitment)
        {
            _commitment = commitment;
        }

        public CommitmentStatus Status
        {
            // Converted by a numeric enum cast, so the two status enums must keep matching
            // underlying values.
            get { return (Ixritec.ApplicationLayer.Budgets.CommitmentStatus)_commitment.Status; }
        }

        public Budget Budget
        {
            get { return _budget; }
        }

        [SchedulerInvocationRequired]
        internal static Commitment Create(BusinessLayer.Budgets.Commitment commitment, Customer customer,
            SalesTeam salesTeam)
        {
            Commitment retVal = null;

            // Created maps to a read-only view and Settled to a settled one. Draft maps to an
            // editable view, the only branch that uses salesTeam. Any other status throws
            // ArgumentException naming it, and a business object of the wrong type fails its cast
            // with InvalidCastException.
            if (commitment.Status == BusinessLayer.Budgets.CommitmentStatus.Created)
            {
                retVal = ReadOnlyCommitment.Create((BusinessLayer.Budgets.ReadOnlyOrderCommitment) commitment, customer,
                    null);
            }
            else if (commitment.Status == BusinessLayer.Budgets.CommitmentStatus.Draft)
            {
                retVal = EditableCommitment.Create((BusinessLayer.Budgets.EditableCommitment) commitment, salesTeam,
                    customer, null);
            }
            else if (commitment.Status == BusinessLayer.Budgets.CommitmentStatus.Settled)
            {
                retVal = SettledCommitment.Create((BusinessLayer.Budgets.SettledCommitment) commitment, customer);
            }
            else
            {
                throw new ArgumentException("Commitment status: " + commitment.Status);
            }

            return retVal;
        }
    }
}
