/*
 * Read-only view of an order commitment that has been made but not yet settled. Its values are
 * read through from the business object, while the budget, final order and committing user
 * wrappers are built once in Create. SettleAsync settles the commitment inside the scheduler and
 * returns a CommitmentSettlment wrapper. When an outer callback was supplied, the wrapper gets one
 * that reports the resulting SettledCommitment, together with this commitment, back to the owner,
 * such as CommitmentsPresenter.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using BlReadOnlyOrderCommitment = Ixritec.BusinessLayer.Budgets.ReadOnlyOrderCommitment;
using BlCommitmentSettlment = Ixritec.BusinessLayer.Budgets.CommitmentSettlment;
using BlOrder = Ixritec.BusinessLayer.Documents.Orders.Order;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class ReadOnlyCommitment : Commitment
    {
        #region Fields

        private readonly BlReadOnlyOrderCommitment _readOnlyOrderCommitment;
        /// <summary>
        /// Owner's callback, receiving this commitment and the settled commitment created from it.
        /// It may be null.
        /// </summary>
        private readonly Func<ReadOnlyCommitment, SettledCommitment, Task> _settledCommitmentCreated;
        private readonly Customers.Customer _customer;

        /// <summary>
        /// Built once in Create and not refreshed afterwards.
        /// </summary>
        private Documents.Orders.FinalOrder _finalOrder;
        private Users.User _commitingUser;

        #endregion

        #region Ctor

        private ReadOnlyCommitment(BlReadOnlyOrderCommitment readOnlyOrderCommitment, Customers.Customer customer, Func<ReadOnlyCommitment, SettledCommitment, Task> settledCommitmentCreated)
            : base(readOnlyOrderCommitment)
        {
            _readOnlyOrderCommitment = readOnlyOrderCommitment;
            _settledCommitmentCreated = settledCommitmentCreated;
            _customer = customer;
        }

        #endregion

        #region Properties

        public int ReadOnlyCommitmentInternalId
        {
            get { return _readOnlyOrderCommitment.CommitmentInternalId; }
        }
        
        public int OrderInternalId
        {
            get { return _readOnlyOrderCommitment.OrderInternalId; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal Amount
        {
            get { return _readOnlyOrderCommitment.Amount; }
        }

        public override string Note
        {
            get { return _readOnlyOrderCommitment.Note; }
        }

        public DateTime CommitedDate
        {
            get { return _readOnlyOrderCommitment.CommitedDate; }
        }

        public Documents.Orders.FinalOrder Order
        {
            get { return _finalOrder; }
        }

        public Users.User CommitingUser
        {
            get { return _commitingUser; }
        }

        internal BlReadOnlyOrderCommitment BlReadOnlyCommitment
        {
            get
            {
                return _readOnlyOrderCommitment;
            }
        }

        #endregion

        #region Public Methods

        public async Task<CommitmentSettlment> SettleAsync()
        {
            CommitmentSettlment result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Stays null when there is no owner callback, so the settlement wrapper receives
                // no callback at all rather than one that does nothing.
                Func<SettledCommitment, Task> commitmentSettled = null;
                if (_settledCommitmentCreated != null)
                {
                    commitmentSettled = SettledCommitmentCreated;
                }

                // Settle runs inside the scheduled work. The wrapper is stored in the captured
                // variable and returned after the await.
                BlCommitmentSettlment commitmentSettlment = _readOnlyOrderCommitment.Settle();
                result = CommitmentSettlment.Create(commitmentSettlment, _customer, commitmentSettled);
            });
            return result;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Needs to run within the scheduler, as GetReadOnlyCommitmentsAsync does. Each related
        /// wrapper is created only when the business object has a non-null value, otherwise it
        /// stays null.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ReadOnlyCommitment Create(BlReadOnlyOrderCommitment readOnlyOrderCommitment, Customers.Customer customer, Func<ReadOnlyCommitment, SettledCommitment, Task> settledCommitmentCreated)

        {
            return new ReadOnlyCommitment(readOnlyOrderCommitment, customer, settledCommitmentCreated)
            {
                _budget = readOnlyOrderCommitment.Budget == null ? null : Budget.Create(readOnlyOrderCommitment.Budget),
                _finalOrder = readOnlyOrderCommitment.Order == null ? null : new Documents.Orders.FinalOrder(readOnlyOrderCommitment.Order),
                _commitingUser = readOnlyOrderCommitment.CommitingUser == null ? null : new Users.User(readOnlyOrderCommitment.CommitingUser),
            };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds this commitment as the source, which the presenter uses to find and remove it from
        /// its open list.
        /// </summary>
        private async Task SettledCommitmentCreated(SettledCommitment settledCommitment)
        {
            if (_settledCommitmentCreated != null)
            {
                await _settledCommitmentCreated(this, settledCommitment);
            }
        }

        #endregion
    }
}
