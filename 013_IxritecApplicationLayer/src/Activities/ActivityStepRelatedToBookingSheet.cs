/*
 * Represents an activity step tied to a business-layer booking sheet, exposing its name, validity
 * date, enabled state and any booking sheet order. LoadBookingSheetAsync builds the
 * application-layer definition lazily and caches it in _bookingSheet, so every getter awaits that
 * loader first and later calls reuse the same instance. Work on business-layer objects runs inside
 * delegates passed to CustomTaskScheduler.Schedule, with the current customer fetched beforehand
 * and captured. Completion requires the sheet to be enabled and is then handed to the base class's
 * business-layer call.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToBookingSheet : ActivityStepRelatedToObject
    {
        private readonly Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeBookingSheet _activityStepAssignmentOfTypeBookingSheet;
        /// <summary>
        /// Cache for the application-layer definition; null until LoadBookingSheetAsync first
        /// builds it, and never reset in this class.
        /// </summary>
        private BookingSheetDefinition _bookingSheet;

        internal ActivityStepRelatedToBookingSheet(Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeBookingSheet activityStepAssignmentOfTypeBookingSheet, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand, CustomerActivity activity) : base(activityStepAssignmentOfTypeBookingSheet, parentActivityStepWithCommand, activity)
        {
            _activityStepAssignmentOfTypeBookingSheet = activityStepAssignmentOfTypeBookingSheet;
        }

        #region Properties

        public override ActivityStepType Type { get { return ActivityStepType.RelatedToBookingSheet; } }

        #endregion

        #region Public methods

        public override async Task<string> GetDescriptionAsync()
        {
            await LoadBookingSheetAsync();
            return _bookingSheet.Name;
        }

        public override async Task<DateTime?> GetValidityDateAsync()
        {
            await LoadBookingSheetAsync();
            return _bookingSheet.ValidTill;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            // Enabled is checked before the business-layer call, so a disabled sheet throws and
            // the step is not marked; unlike the form and monitoring steps, no proof of filling is
            // required.
            if(await GetIsEnabledAsync() == false)
            {
                throw new InvalidOperationException("BookingSheet is disabled");
            }

            await MarkAsCompletedOnBlAsync();
            // The result is read back from Status after the business-layer call rather than
            // assumed to be true.
            return this.Status == ActivityStepStatus.Completed;
        }

        public async Task<BookingSheetDefinition> GetBookingSheetAsync()
        {
            await LoadBookingSheetAsync();
            return _bookingSheet;
        }

        /// <summary>
        /// Builds a fresh order wrapper on every call, with no caching; returns null when the
        /// assignment has no BookingSheetOrder.
        /// </summary>
        public async Task<BookingSheetOrder> GetBookingSheetOrderAsync()
        {
            BookingSheetOrder bookingSheetOrder = null;
            // The customer is resolved from the session's current customer activity before
            // scheduling, because the scheduled delegate is synchronous and cannot await.
            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                if(this._activityStepAssignmentOfTypeBookingSheet.BookingSheetOrder != null)
                {
                    var factory = new BookingSheetOrderFactory();
                    bookingSheetOrder = factory.CreateBookingSheetOrder(this._activityStepAssignmentOfTypeBookingSheet.BookingSheetOrder, customer.BlCustomer);
                }
            });
            return bookingSheetOrder;
        }

        public override async Task<bool> GetIsEnabledAsync()
        {
            // A null definition counts as enabled, so only an explicit Enabled of false blocks the
            // step.
            return (await GetBookingSheetAsync())?.Enabled ?? true;
        }

        public override async Task<string> GetDisabledMessageAsync()
        {
            return (await GetBookingSheetAsync())?.DisabledMessage ?? null;
        }

        #endregion

        #region Private methods

        private async Task LoadBookingSheetAsync()
        {
            if(_bookingSheet == null)
            {
                var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Dispatches on the business-layer sheet type and casts to the matching
                    // subtype, so Type and the runtime class must agree or the cast throws
                    // InvalidCastException.
                    switch(_activityStepAssignmentOfTypeBookingSheet.BookingSheet.Type)
                    {
                        case Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
                            var official = (Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)_activityStepAssignmentOfTypeBookingSheet.BookingSheet;
                            _bookingSheet = OfficialBookingSheetDefinition.Create(official, customer.BlCustomer);
                            break;

                        case Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
                            var suggested = (Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)_activityStepAssignmentOfTypeBookingSheet.BookingSheet;
                            _bookingSheet = SuggestedBookingSheetDefinition.Create(suggested, customer.BlCustomer);
                            break;

                        default:
                            // Any other type value aborts the load with the runtime class name in
                            // the message, leaving _bookingSheet null so the next call tries
                            // again.
                            throw new ArgumentException(string.Format("Unknown type ({0}) of booking sheet", _activityStepAssignmentOfTypeBookingSheet.BookingSheet.GetType()));
                    }
                });
            }
        }

        #endregion
    }
}
