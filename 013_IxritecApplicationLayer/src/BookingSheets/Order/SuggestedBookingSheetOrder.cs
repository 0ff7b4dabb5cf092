#region

using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Customer = Ixritec.BusinessLayer.Customers.Customer;

#endregion

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Presenter for a booking sheet order that holds the quantities a sales rep suggested. Saving
    /// hands back the order the business layer returns, which may already be a confirmed one.
    /// </summary>
    public class SuggestedBookingSheetOrder : EditableBookingSheetOrder
    {
        #region Constructors

        private SuggestedBookingSheetOrder(BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder order, Customer customer)
            : base(order, customer)
        {
            _suggestedBookingSheetOrder = order;
            _customer = customer;
        }

        #endregion

        #region Internal events

        internal event EventHandler<BookingSheetOrderCanceledEventHandler> BookingSheetOrderCanceled;

        #endregion

        #region Public properties

        public override BookingSheetOrderType Type
        {
            get { return BookingSheetOrderType.Suggested; }
        }

        public override DateTime? CreationDate
        {
            get { return _suggestedBookingSheetOrder.SuggestedDate; }
        }

        public override User Creator
        {
            get { return _suggestedBy; }
        }

        public DateTime? SuggestedDate
        {
            get { return _suggestedBookingSheetOrder.SuggestedDate; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate
        {
            get { return _suggestedBookingSheetOrder.SuggestedRebate; }
        }

        public decimal? SuggestedValue
        {
            get { return _suggestedBookingSheetOrder.SuggestedValue; }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// SaveAsync replaces the business-layer instance, so callers read it again rather than
        /// cache it.
        /// </summary>
        internal BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder BlBookingSheetOrder
        {
            get { return _suggestedBookingSheetOrder; }
        }

        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection
        {
            get { return _suggestedBookingSheetOrder.BookingSheetOrderRecipients; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The business layer returns the order to keep using: a suggested order while it stays
        /// suggested, another type once the save confirms it.
        /// </summary>
        public async Task<BookingSheetOrder> SaveAsync()
        {
            BookingSheetOrder result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var savedBookingSheetOrder = _suggestedBookingSheetOrder.Save();
                if (savedBookingSheetOrder is BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder savedSuggestedBookingSheetOrder)
                {
                    _suggestedBookingSheetOrder = savedSuggestedBookingSheetOrder;
                    _bookingSheetOrder = savedSuggestedBookingSheetOrder;
                    _suggestedBy = savedSuggestedBookingSheetOrder.SuggestedBy != null ? new User(savedSuggestedBookingSheetOrder.SuggestedBy) : null;
                    result = this;
                }
                else
                {
                    result = new BookingSheetOrderFactory().CreateBookingSheetOrder(savedBookingSheetOrder, _customer);
                }
            });

            await OnBookingSheetOrderSaved(result);
            await ExecuteAfterSaveAsync();

            return result;
        }

        /// <summary>
        /// Cancelling produces a separate final order, handed to subscribers and returned.
        /// </summary>
        public async Task<FinalConfirmedSuggestedBookingSheetOrder> CancelAsync()
        {
            if (_wasCanceled)
            {
                throw new InvalidOperationException("Can not cancel allready canceled SuggestedBookingSheetOrder");
            }

            FinalConfirmedSuggestedBookingSheetOrder result = null;
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = FinalConfirmedSuggestedBookingSheetOrder.Create(_suggestedBookingSheetOrder.Cancel(activity), _customer);
            });

            _wasCanceled = true;
            BookingSheetOrderCanceled?.Invoke(this, new BookingSheetOrderCanceledEventHandler(this, result));
            ExecuteAfterCancel();

            return result;
        }

        public override Task<bool> CanPrintAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Must run inside the scheduler because it reads business-layer members directly.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetOrder Create(BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder suggestedBookingSheetOrder,
            Customer customer)
        {
            var result = new SuggestedBookingSheetOrder(suggestedBookingSheetOrder, customer);
            result.InitBaseProperties();
            result._suggestedBy = suggestedBookingSheetOrder.SuggestedBy != null ? new User(suggestedBookingSheetOrder.SuggestedBy) : null;

            return result;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// A suggested order is not paid, so it has no unpaid confirmed rebate.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            return 0;
        }

        #endregion

        #region Protected methods

        protected override Task PrefillBookingSheetsConfirmedQtyAsync()
        {
            throw new InvalidOperationException("Confirmed Qty can be prefilled only for final suggested bookingsheets");
        }

        protected virtual async Task OnBookingSheetOrderSaved(BookingSheetOrder e)
        {
            if (BookingSheetOrderSaved != null)
            {
                await BookingSheetOrderSaved(this, e);
            }
        }

        #endregion

        #region Fields

        private BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder _suggestedBookingSheetOrder;
        private readonly Customer _customer;
        private User _suggestedBy;
        private bool _wasCanceled;

        #endregion

        /// <summary>
        /// Awaited by OnBookingSheetOrderSaved; a single delegate, called only when set.
        /// </summary>
        internal Func<SuggestedBookingSheetOrder, BookingSheetOrder, Task> BookingSheetOrderSaved;
    }
}
