/*
 * Wraps a business-layer settled commitment for display. Amounts, dates and note are read through
 * from the business object, while the budget and user wrappers are built once in Create. Order
 * data is filled only when the underlying object is a settled order commitment. GetPhotoAsync
 * loads the photo blob stored under the commitment's PhotoName.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using BlSettledCommitment = Ixritec.BusinessLayer.Budgets.SettledCommitment;
using BlOrderSettledCommitment = Ixritec.BusinessLayer.Budgets.SettledOrderCommitment;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class SettledCommitment : Commitment
    {
        #region Fields

        private readonly BlSettledCommitment _settledCommitment;

        private Users.User _commitingUser;
        private Users.User _settlingUser;
        private Documents.Orders.FinalOrder _order;
        /// <summary>
        /// Set only for settled order commitments and left at 0 otherwise.
        /// </summary>
        private int _orderInternalId;

        #endregion

        #region Ctor

        private SettledCommitment(BlSettledCommitment settledCommitment)
            : base(settledCommitment)
        {
            _settledCommitment = settledCommitment;
        }

        #endregion

        #region Properties

        public int SettledCommitmentInternalId
        {
            get { return _settledCommitment.CommitmentInternalId; }
        }

        public int OrderInternalId
        {
            get { return _orderInternalId; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal Amount
        {
            get { return _settledCommitment.Amount; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SettledAmount
        {
            get { return _settledCommitment.SettledAmount; }
        }

        public override string Note
        {
            get { return _settledCommitment.Note; }
        }

        public DateTime CommitedDate
        {
            get { return _settledCommitment.CommitedDate; }
        }

        public DateTime SettledDate
        {
            get { return _settledCommitment.SettledDate; }
        }

        public Users.User CommitingUser
        {
            get { return _commitingUser; }
        }

        public Users.User SettlingUser
        {
            get { return _settlingUser; }
        }

        public Documents.Orders.FinalOrder Order
        {
            get { return _order; }
        }

        #endregion

        #region public methods
        /// <summary>
        /// Looks up the blob by the business object's PhotoName and passes loadData straight
        /// through to BlobFile.LoadExistingFileAsync.
        /// </summary>
        public async Task<BlobFile> GetPhotoAsync(bool loadData = true)
        {
            return await BlobFile.LoadExistingFileAsync(_settledCommitment.PhotoName, loadData);
        }
        #endregion

        #region Internal Methods

        [SchedulerInvocationRequired]
        internal static SettledCommitment Create(BlSettledCommitment settledCommitment, Customers.Customer customer)
        {
            var settled = new SettledCommitment(settledCommitment)
            {
                _budget = settledCommitment.Budget == null ? null : Budget.Create(settledCommitment.Budget),
                _commitingUser = settledCommitment.CommitingUser == null ? null : new Users.User(settledCommitment.CommitingUser),
                _settlingUser = settledCommitment.SettlingUser == null ? null : new Users.User(settledCommitment.SettlingUser),
            };

            // The as-cast yields null for other settled commitment types. In that case Order stays
            // null and OrderInternalId stays 0, with no exception.
            var orderSettledCommitment = settledCommitment as BlOrderSettledCommitment;
            if (orderSettledCommitment != null)
            {
                // A null Order gives a null wrapper, but OrderInternalId is still copied.
                settled._order = orderSettledCommitment.Order == null ? null : new Documents.Orders.FinalOrder(orderSettledCommitment.Order);
                settled._orderInternalId = orderSettledCommitment.OrderInternalId;
            }

            return settled;
        }

        #endregion
    }
}
