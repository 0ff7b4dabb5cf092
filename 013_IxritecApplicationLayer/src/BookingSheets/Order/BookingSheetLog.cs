/*
 * Application-layer view of a business-layer booking-sheet log that records a no-sale with its
 * reason and the customer activity it was made on. Create wraps the business log, turning its
 * definition into an Official or Suggested definition and wrapping the creator, reason and
 * activity. The log can be edited only while the session's current customer activity equals the
 * log's activity. SetNoSaleReasonAsync and RemoveAsync check this, do the business-layer work on
 * CustomTaskScheduler, then notify BookingSheetsPresenter. Two logs are equal when their
 * BookingSheetLogInternalId values match.
 */
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Customers;
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Activities;
using System.Linq;
using System.Runtime.CompilerServices;
using OfficialBookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.OfficialBookingSheetDefinition;
using SuggestedBookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition;
  
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetLog : BookingSheetItem
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLog _bookingSheetLog;
        private Users.User _creator;
        private Definition.BookingSheetDefinition _bookingSheetDefinition;
        private CodelistItem _noSaleReason;
        private Activities.CustomerActivity _activity;

        /// <summary>
        /// Private, so instances are built only through Create, which fills the remaining fields.
        /// </summary>
        private BookingSheetLog(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLog bookingSheetLog)
        {
            _bookingSheetLog = bookingSheetLog;
        }

        internal Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLog BlBookingSheetLog 
        {
            get { return _bookingSheetLog; }
        }

        public override Definition.BookingSheetDefinition BookingSheetDefinition 
        {
            get { return _bookingSheetDefinition; }
        }

        public override DateTime? CreationDate
        {
            // The creation date reported for a log is its no-sale date.
            get { return _bookingSheetLog.NoSaleDate; }
        }

        public override Users.User Creator 
        {
            get { return _creator;  }
        }

        public override BookingSheetItemType BookingSheetItemType
        {
            get { return Order.BookingSheetItemType.BookingSheetLog; }
        }

        public CodelistItem NoSaleReason
        {
            get { return _noSaleReason; }
        }

        public Activities.CustomerActivity Activity
        {
            get { return _activity; }
        }

        /// <summary>
        /// It reads business-layer objects directly, so callers must already run on the scheduler,
        /// as the attribute marks.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static BookingSheetLog Create(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetLog bookingSheetLog, Customer customer)
        {
            BookingSheetLog result = new BookingSheetLog(bookingSheetLog);

            // A missing definition, or one that is neither Official nor Suggested, leaves
            // BookingSheetDefinition null.
            if (bookingSheetLog.BookingSheetDefinition != null)
            {
                if (bookingSheetLog.BookingSheetDefinition.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.Official)
                    result._bookingSheetDefinition = OfficialBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)bookingSheetLog.BookingSheetDefinition, customer);
                else if (bookingSheetLog.BookingSheetDefinition.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested)
                    result._bookingSheetDefinition = SuggestedBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)bookingSheetLog.BookingSheetDefinition, customer);
            }

            // Each wrapper is null exactly when the matching business value is null.
            result._creator = bookingSheetLog.Creator != null ? new Users.User(bookingSheetLog.Creator) : null;
            result._noSaleReason = bookingSheetLog.NoSaleReason != null ? new CodelistItem(bookingSheetLog.NoSaleReason) : null;
            result._activity = bookingSheetLog.Activity != null ? new Activities.CustomerActivity(bookingSheetLog.Activity) : null;
            return result;
        }

        public bool CanEdit()
        {
            bool res = false;

            // With no running customer activity nothing is editable, so both mutators below throw.
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            if (activity != null)
            {
                res = activity.Equals(Activity);
            }

            return res;
        }

        public async Task SetNoSaleReasonAsync(CodelistItem noSaleReason)
        {
            if (!CanEdit() )
            {
                throw new InvalidOperationException();
            }

            // The wrapper field is set before the scheduled business write, so NoSaleReason shows
            // the new value while the write is pending.
            _noSaleReason = noSaleReason;

            await CustomTaskScheduler.Schedule(delegate
            {
                _bookingSheetLog.SetNoSaleReason(noSaleReason.BlCodelistItem);
            });

            // The presenter is notified only after the business-layer write has finished.
            BookingSheetsPresenter.BookingSheetLogReasonChanged(this);
        }
        public async Task RemoveAsync()
        {
            if (!CanEdit() )
            {
                throw new InvalidOperationException();
            }

            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            // The session is read again here, and an explicit message is given if no activity is
            // running at this point.
            if (activity == null) throw new InvalidOperationException("Activity is not currently running");

            await CustomTaskScheduler.Schedule(delegate
            {
                // Rather than using _bookingSheetLog directly, this reloads the customer's logs
                // for the current user, narrowed to those created on the current activity with
                // this log's definition. It then removes the first match, so at most one log is
                // removed per call.
                var allBookingSheetLogs = activity.CustomerActivityBl.Customer.GetBookingSheetLogs(user);

                var filter = new BookingSheetLogCollectionFilterBuilder();
                filter.FilterBookingSheetLogsCreatedOnActivity(activity.CustomerActivityBl);
                filter.FilterBookingSheetLogsWithDefinition(new[] { _bookingSheetDefinition.BlBookingSheetDefinition });
                allBookingSheetLogs.LoadItems(filter);

                var bookingSheetLog = allBookingSheetLogs.FirstOrDefault();
                if (bookingSheetLog != null)
                {
                    allBookingSheetLogs.RemoveBookingSheetLog(bookingSheetLog);
                }
                
            });

            // This runs whether or not a matching log was found and removed above.
            BookingSheetsPresenter.RemoveBookingSheetLogFromConfirmedItems(this);
        }

        /// <summary>
        /// If two BookingSheetLog instances have same BookingSheetLogInternalId then they are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            BookingSheetLog obj1 = obj as BookingSheetLog;
            if (obj1 != null)
            {
                // Reference equality from the base is the fallback when either side has no
                // business log. When both have one, equal ids make two distinct instances equal.
                result = base.Equals(obj);
                if (BlBookingSheetLog != null && obj1.BlBookingSheetLog != null)
                {
                    result = BlBookingSheetLog.BookingSheetLogInternalId == obj1.BlBookingSheetLog.BookingSheetLogInternalId;
                }
            }
            return result;
        }

        
    }
}
