using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.ApplicationLayer.ShelfAudits;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using PaymentMode = Ixritec.ApplicationLayer.Payments.PaymentMode;
using TripMode = Ixritec.ApplicationLayer.WorkingDay.TripMode;
using MonitoringResultDefaultScreen = Ixritec.ApplicationLayer.ShelfAudits.MonitoringResultDefaultScreen;

namespace Ixritec.ApplicationLayer.Users
{
    /// <summary>
    /// Manages User's settings. The purpose of this entity is to give easy access to the business configuration NOT available in DSA settings.
    /// <para>Example: the GetGpsTrackingAsync() method will tell you whether you should track this user.</para>
    /// </summary>
    internal class Configuration : IConfiguration
    {
        /// <summary>
        /// The user whose BlUser.Configuration the per-user getters read. Nothing is cached here,
        /// so each call reads whatever that configuration holds at the moment the scheduled lambda
        /// runs.
        /// </summary>
        private readonly User _user;

        /// <summary>
        /// There is no null check here. A null user only fails later, when a getter's lambda
        /// dereferences _user.
        /// </summary>
        internal Configuration(User user)
        {
            _user = user;
        }

        /// <summary>
        /// Determines whether this user should be tracked.
        /// </summary>
        public async Task<bool> GetGpsTrackingAsync()
        {
            // Every getter follows this pattern. The read runs inside the scheduled lambda and
            // writes a captured local. The local's initial value comes back only if the lambda
            // does not assign it. In the plain getters the lambda always assigns once it runs to
            // completion, so the initial value matters only when it does not.
            var result = false;

            // The local must be read only after this await completes. Returning before it would
            // hand back the initial false whatever the configuration says.
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.GpsTracking);
            return result;
        }

        /// <summary>
        /// Determines whether time tracking solution should be shown.
        /// </summary>
        public async Task<bool> GetShowTimeTrackingAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.ShowTimeTracking);
            return result;
        }
        /// <summary>
        /// Determines whether info about not downloaded sales folder should be shown.
        /// </summary>
        public async Task<bool> GetShowInfoAboutNotDownloadedSalesfolderAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.ShowInfoAboutNotDownloadedSalesfolder);
            return result;
        }

        /// <summary>
        /// Gets the default message duration in days
        /// </summary>
        public async Task<int> GetDefaultMessageDurationInDaysAsync()
        {
            // 30 is kept only if the lambda does not assign. Otherwise the configured number of
            // days is returned unchanged, with no range check.
            var result = 30;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.DefaultMessageDurationInDays);
            return result;
        }

        /// <summary>
        /// Gets the work start time.
        /// </summary>
        public async Task<TimeSpan> GetWorkStartAsync()
        {
            // new TimeSpan() is zero, that is 00:00. It is kept only if the lambda does not
            // assign.
            var result = new TimeSpan();

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.WorkStart);
            return result;
        }

        /// <summary>
        /// Gets the work end time.
        /// </summary>
        public async Task<TimeSpan> GetWorkEndAsync()
        {
            var result = new TimeSpan();

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.WorkEnd);
            return result;
        }

        /// <summary>
        /// Gets the ability to adjust POS material after the audit is completed
        /// </summary>
        public async Task<bool> GetAdjustPosMaterialAfterAuditAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.AdjustPosMaterialAfterAudit);
            return result;
        }

        /// <summary>
        /// Gets option how should be the time split into activities.
        /// </summary>
        public async Task<ActivityTimeSplit> GetActivityTimeSplitAsync()
        {
            var result = ActivityTimeSplit.Off;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.ActivityTimeSplit);
            return result;
        }

        /// <summary>
        /// Gets the number of days from synchronization date in history which
        /// should be monitored by system
        /// </summary>
        public async Task<int> GetSyncMonitoringDaysAsync()
        {
            // 30 days is kept only if the lambda does not assign. The configured value is passed
            // through without bounds.
            var result = 30;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.SyncMonitoringDays);
            return result;
        }

        /// <summary>
        /// Gets the driver's log management type. 
        /// </summary>
        public async Task<DriversLogManagementType> GetDriversLogManagementTypeAsync()
        {
            var result = DriversLogManagementType.VisitBased;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.DriversLogManagementType);
            return result;
        }

        /// <summary>
        /// Gets a default monitoring hierarchy option
        /// </summary>
        public async Task<MonitoringHierarchyNodeType> GetConfiguredDefaultHierarchyTypeAsync()
        {
            var result = MonitoringHierarchyNodeType.Category;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The enum cast converts by underlying number, not by member name, and it does not
                // reject numbers that have no matching member. Once the lambda runs, the Category
                // default is always overwritten.
                var hierarchyType = _user.BlUser.Configuration.DefaultMonitoringHierarchyType;
                result = (MonitoringHierarchyNodeType)hierarchyType;
            });
            return result;
        }

        /// <summary>
        /// Gets the first day of the week
        /// </summary>
        public async Task<DayOfWeek> GetFirstWeekDayAsync()
        {
            var result = DayOfWeek.Monday;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.FirstWeekDay);
            return result;
        }

        /// <summary>
        /// Gets days in the week which are not working days
        /// </summary>
        public async Task<List<DayOfWeek>> GetWeekendDaysAsync()
        {
            // The empty list survives only if the lambda does not assign. Otherwise the caller
            // gets whatever list the configuration property returns.
            var result = new List<DayOfWeek>();

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.WeekendDays);
            return result;
        }

        /// <summary>
        /// Gets working day trip mode - day split option
        /// </summary>
        public async Task<TripMode> GetTripModeAsync()
        {
            // SingleDay is also what comes back when the configured business-layer TripMode
            // matches none of the cases below, not only when the lambda does not run.
            var result = TripMode.SingleDay;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Inside this method, bare TripMode means the application-layer alias, so each
                // case label spells out the business-layer enum in full. The mapping goes member
                // by member, so the two enums need not share numeric values.
                switch (_user.BlUser.Configuration.TripMode)
                {
                    case BusinessLayer.Configurations.TripMode.SingleDayOneTripPerDay:
                        result = TripMode.SingleDayOneTripPerDay;
                        break;
                    case BusinessLayer.Configurations.TripMode.SingleDay:
                        result = TripMode.SingleDay;
                        break;
                    case BusinessLayer.Configurations.TripMode.MultidayStartDayTimeConsidered:
                        result = TripMode.MultidayStartDayTimeConsidered;
                        break;
                    case BusinessLayer.Configurations.TripMode.MultidayStartDayTimeNotConsidered:
                        result = TripMode.MultidayStartDayTimeNotConsidered;
                        break;
                    case BusinessLayer.Configurations.TripMode.OvernightStartDayTimeConsidered:
                        result = TripMode.OvernightStartDayTimeConsidered;
                        break;
                    case BusinessLayer.Configurations.TripMode.OvernightStartDayTimeNotConsidered:
                        result = TripMode.OvernightStartDayTimeNotConsidered;
                        break;
                }
            });
            return result;
        }

        /// <summary>
        /// Gets background synchronization mode.
        /// </summary>
        public async Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync()
        {
            var result = BackgroundSynchronizationMode.Disabled;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.BackgroundSynchronizationMode);
            return result;
        }

        /// <summary>
        /// Gets synchronization mode of activity.
        /// </summary>
        public async Task<ActivityBackgroundSynchronizationMode> GetActivityBackgroundSynchronizationModeAsync()
        {
            var result = ActivityBackgroundSynchronizationMode.Both;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.ActivityBackgroundSynchronizationMode);
            return result;
        }

        /// <summary>
        /// Gets timeout after which to remind the user to synchronize data before start a trip.
        /// </summary>
        public async Task<RemindSyncBeforeStartTripOption> GetRemindSyncBeforeStartTripOptionAsync()
        {
            var result = RemindSyncBeforeStartTripOption.After12Hours;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.RemindSyncBeforeStartTripOption);
            return result;
        }

        /// <summary>
        /// Gets type of forced synchronization at the end of the trip.
        /// </summary>
        public async Task<TripEndForegroundSynchronizationOption> GetTripEndForegroundSynchronizationOptionAsync()
        {
            var result = TripEndForegroundSynchronizationOption.Regular;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.TripEndForegroundSynchronizationOption);
            return result;
        }

        /// <summary>
        /// Gets distribution of other Users' Orders and Compensations option.
        /// </summary>
        public async Task<DistributionOtherUsersOrdersAndCompensationsOption> GetDistributionOtherUsersOrdersAndCompensationsOptionAsync()
        {
            var result = DistributionOtherUsersOrdersAndCompensationsOption.OnlyWhenDocumentsAreAllowedToBeEdited;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.DistributionOtherUsersOrdersAndCompensationsOption);
            return result;
        }

        /// <summary>
        /// Gets whether the adjusting of booking sheet rebates option is available.
        /// </summary>
        public async Task<bool> GetAdjustBookingSheetRebatesAsync()
        {            
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.AdjustBookingSheetRebates);
            return result;
        }

        /// <summary>
        /// Gets payments mode option.
        /// </summary>
        public async Task<PaymentMode> GetPaymentModeAsync()
        {
            var result = PaymentMode.Global;
            await CustomTaskScheduler.Schedule(() =>
            {
                var paymentMode = _user.BlUser.Configuration.PaymentMode;
                // This cast is by underlying number, as in GetConfiguredDefaultHierarchyTypeAsync.
                // A business-layer value with no matching application-layer member passes through
                // as an unnamed number rather than falling back to Global.
                result = (PaymentMode)paymentMode;
            });
            return result;
        }

        /// <summary>
        /// Gets whether duplicate activities option is available
        /// </summary>
        public async Task<StartDuplicateActivitiesOption> GetStartDuplicateActivitiesOptionAsync()
        {            
            var result = StartDuplicateActivitiesOption.AddNameAndTimeToTheActivity;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.StartDuplicateActivities);
            return result;
        }

        /// <summary>
        /// Gets whether the receivables overpayment option is available.
        /// </summary>
        public async Task<bool> GetReceivableOverpaidIsAllowedAsync()
        {
            // This getter and the next two start from true. If the lambda does not assign, the
            // option reads as allowed, enabled or required rather than off.
            var isAllowed = true;

            await CustomTaskScheduler.Schedule(() =>
                isAllowed = _user.BlUser.Configuration.IsReceivableOverpaidAllowed);
            return isAllowed;
        }

        /// <summary>
        /// Gets whether the payers pay option is available for receivables document.
        /// </summary>
        public async Task<bool> GetIsReceivablePayersPayEnabledAsync()
        {
            var isAllowed = true;

            await CustomTaskScheduler.Schedule(() =>
                isAllowed = _user.BlUser.Configuration.IsReceivablePayersPayEnabled);
            return isAllowed;
        }

        /// <summary>
        /// Gets whether the lockscreen protection is required.
        /// </summary>
        public async Task<bool> GetIsLockscreenProtectionRequiredAsync()
        {
            var isRequired = true;

            await CustomTaskScheduler.Schedule(() =>
                isRequired = _user.BlUser.Configuration.IsLockscreenProtectionRequired);

            return isRequired;
        }

        /// <summary>
        /// If credit block notification is enabled, user will receive notification about credit blocks in orders.
        /// </summary>
        public async Task<bool> GetIsCreditBlockNotificationEnabledAsync()
        {
            var enabled = false;

            await CustomTaskScheduler.Schedule(() =>
                enabled = _user.BlUser.Configuration.IsCreditBlockNotificationEnabled);

            return enabled;
        }

        /// <summary>
        ///	Gets the availability of the option in the configuration to
        /// prefill booking sheets with "confirmed qty" or "received qty".
        /// </summary>
        public async Task<bool> GetIsPrefillBookingSheetsConfirmedQtyEnabledAsync()
        {
            var enabled = false;

            await CustomTaskScheduler.Schedule(() =>
                enabled = _user.BlUser.Configuration.IsPrefillBookingSheetsConfirmedQtyEnabled);

            return enabled;
        }

        /// <summary>
        /// Gets edit route template mode
        /// </summary>
        public async Task<EditRouteTemplatesMode> GetEditRouteTemplatesModeAsync()
        {
            var result = EditRouteTemplatesMode.AllSchedulesOnUndelivered;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.EditRouteTemplatesMode);
            return result;
        }

        /// <summary>
        /// Gets the permission for modifying existing customers.
        /// </summary>
        public async Task<CustomerModificationPermission> GetCustomerModificationPermissionAsync()
        {
            var permission = CustomerModificationPermission.None;

            await CustomTaskScheduler.Schedule(() =>
                permission = _user.BlUser.Configuration.CustomerModificationPermission);
            return permission;
        }
        /// <summary>
        /// Gets the availability of the configuration that upload all user's data (if possible) before the full synchronization.
        /// </summary>
        public async Task<bool> GetIsUploadDataBeforeFullSyncForcedAsync()
        {
            var enabled = false;

            await CustomTaskScheduler.Schedule(() =>
                enabled = _user.BlUser.Configuration.IsUploadDataBeforeFullSyncForced);
            return enabled;
        }

        /// <summary>
        /// Gets the reminder of the duration of all activity steps.
        /// </summary>
        public async Task<ActivityStepValidityReminderType> GetActivityStepValidityReminderAsync()
        {
            var result = ActivityStepValidityReminderType.Off;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.ActivityStepValidityReminder);
            return result;
        }

        /// <summary>
        /// Checks if Manual Discount field is available in quick order entry form.
        /// </summary>
        public async Task<bool> IsQuickOrderManualDiscountFieldAvailableAsync()
        {
            var result = false;

            // The field is available only for SmartManualDiscountOnly. Every other capture option
            // yields false.
            await CustomTaskScheduler.Schedule(() =>
                result =  _user.BlUser.Configuration.QuickOrderEntryManualDiscountCapture ==
                QuickOrderEntryManualDiscountCaptureOption.SmartManualDiscountOnly);
            return result;
        }

        /// <summary>
        /// Checks if Inventory field is available in quick order entry form.
        /// </summary>
        public async Task<bool> IsQuickOrderInventoryFieldAvailableAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                var inventoryFieldCapture = _user.BlUser.Configuration.QuickOrderEntryInventoryCapture;

                // Only these two capture options show the field. Any other option leaves result
                // false.
                result = inventoryFieldCapture == QuickOrderEntryInventoryCaptureOption.VanInventoryAndSmartComments ||
                         inventoryFieldCapture == QuickOrderEntryInventoryCaptureOption.VanInventoryOnly;

            });
            return result;
        }

        /// <summary>
        /// Gets the order screen mode.
        /// </summary>
        public async Task<OrderScreenMode> GetOrderScreenModeAsync()
        {
            var result = OrderScreenMode.Normal;

            // This reads the static business-layer Configuration, not the user's configuration.
            // The full namespace is required because inside this class the bare name Configuration
            // resolves to this class itself.
            await CustomTaskScheduler.Schedule(() =>
                result = BusinessLayer.Configurations.Configuration.OrderScreenMode);
            return result;
        }

        /// <summary>
        /// Get Decimal Number
        /// </summary>
        public async Task<int> GetNumberOfDecimalPlacesAsync()
        {
            // 0 is kept when RoundEndPrices matches none of the four cases. Example: TwoDecimal
            // yields 2 and FourDecimal yields 4.
            var result = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                // This is a static business-layer setting, shared rather than per-user, and
                // qualified for the same name clash as in GetOrderScreenModeAsync.
                switch (BusinessLayer.Configurations.Configuration.RoundEndPrices)
                {
                    case RoundEndPricesTo.OneDecimal:
                        result = 1;
                        break;
                    case RoundEndPricesTo.TwoDecimal:
                        result = 2;
                        break;
                    case RoundEndPricesTo.ThreeDecimal:
                        result = 3;
                        break;
                    case RoundEndPricesTo.FourDecimal:
                        result = 4;
                        break;
                }
            });
            return result;
        }

        /// <summary>
        /// Gets whether the option to scan customer product codes is available for orders.
        /// </summary>
        public async Task<bool> GetIsOrderScanCusProdCodesAllowedAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.OrderScanCusProdCodes);
            return result;
        }

        /// <summary>
        /// Gets whether a receivable payment should be allowed to cancel or edit from receivables list.
        /// </summary>
        public async Task<bool> GetCanPayAndCancelReceivablePaymentOutsideVisitAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.CanPayAndCancelReceivablePaymentOutsideVisit);
            return result;
        }

        /// <summary>
        /// Gets synchronization mode of customer modifications.
        /// </summary>
        public async Task<CustomerModificationSynchronizationMode> GetCustomerModificationSynchronizationModeAsync()
        {
            var result = CustomerModificationSynchronizationMode.OnlyAddedCustomers;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.CustomerModificationSynchronizationMode);
            return result;
        }

        /// <summary>
        /// Gets the mode of downloading the sales folder during synchronization.
        /// </summary>
        public async Task<DownloadSalesFolderDuringSynchronizationMode> GetDownloadSalesFolderDuringSynchronizationModeAsync()
        {
            var result = DownloadSalesFolderDuringSynchronizationMode.ReturnFromServerDirectly;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.DownloadSalesFolderDuringSynchronizationMode);
            return result;
        }

        /// <summary>
        /// Get the Monitoring Response Screen Mode.
        /// </summary>
        public async Task<MonitoringResultDefaultScreen> GetMonitoringResultDefaultScreenAsync()
        {
            var result = MonitoringResultDefaultScreen.MonitoringDetail;
            await CustomTaskScheduler.Schedule(() =>
            {
                // This is a static business-layer setting, not read from _user. The two screen
                // enums are compared by member rather than cast, so their numeric values need not
                // line up.
                var screenMode = BusinessLayer.Configurations.Configuration.MonitoringResultDefaultScreen;

                if (screenMode == BusinessLayer.Configurations.MonitoringResultDefaultScreen.MonitoringDetail)
                {
                    result = MonitoringResultDefaultScreen.MonitoringDetail;
                    // This return leaves only the lambda. The method still awaits and then returns
                    // result.
                    return;
                }

                // Any value other than these two keeps the MonitoringDetail default.
                if (screenMode == BusinessLayer.Configurations.MonitoringResultDefaultScreen.Realograms)
                {
                    result = MonitoringResultDefaultScreen.Realograms;
                }
            });
            return result;
        }

        /// <summary>
        /// Gets whether it is allowed to send monitoring multimedia by the visit is uploaded separately or photo filter is enabled.
        /// </summary>
        public async Task<bool> GetMonitoringMultimediaUploadingAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.IsMonitoringMultimediaUploadingEnabled);
            return result;
        }

        /// <summary>
        /// Gets whether it is allowed to edit confirmed activity start time.
        /// </summary>
        public async Task<bool> GetCanEditConfirmedActivityStartTimeAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.IsEditConfirmedActivityStartTimeAllowed);
            return result;
        }

        /// <summary>
        /// Gets option for enter deposit mode.
        /// </summary>
        public async Task<EnterDepositMode> GetEnterDepositModeAsync()
        {
            var result = EnterDepositMode.OrderOnly;

            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.EnterDepositMode);
            return result;
        }

        /// <summary>
        /// Gets whether it is allowed to import photo to monitoring.
        /// </summary>
        public async Task<bool> GetCanImportPhotoToMonitoringAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
                result = _user.BlUser.Configuration.IsImportPhotoToMonitoringAllowed);
            return result;
        }
    }
}
