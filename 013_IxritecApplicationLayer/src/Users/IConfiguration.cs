/*
 * Internal read-only view of user configuration. Every member is a parameterless asynchronous
 * getter that returns one setting, as a flag, count, time span, weekday or option enum, and
 * callers await each setting separately. The PaymentMode, TripMode and
 * MonitoringResultDefaultScreen aliases take precedence over same-named types from the imported
 * namespaces, so those members always return the application-layer enums.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.ShelfAudits;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using PaymentMode = Ixritec.ApplicationLayer.Payments.PaymentMode;
using TripMode = Ixritec.ApplicationLayer.WorkingDay.TripMode;
using MonitoringResultDefaultScreen = Ixritec.ApplicationLayer.ShelfAudits.MonitoringResultDefaultScreen;

namespace Ixritec.ApplicationLayer.Users
{
    interface IConfiguration
    {
        Task<bool> GetGpsTrackingAsync();
        Task<bool> GetShowTimeTrackingAsync();
        Task<bool> GetShowInfoAboutNotDownloadedSalesfolderAsync();

        Task<Int32> GetDefaultMessageDurationInDaysAsync();

        /// <summary>
        /// Returned as a TimeSpan rather than a DateTime, so it carries no date; the work end
        /// getter below uses the same form.
        /// </summary>
        Task<TimeSpan> GetWorkStartAsync();
        Task<TimeSpan> GetWorkEndAsync();

        Task<bool> GetAdjustPosMaterialAfterAuditAsync();

        Task<ActivityTimeSplit> GetActivityTimeSplitAsync();

        Task<int> GetSyncMonitoringDaysAsync();

        Task<DriversLogManagementType> GetDriversLogManagementTypeAsync();

        Task<MonitoringHierarchyNodeType> GetConfiguredDefaultHierarchyTypeAsync();

        /// <summary>
        /// The week layout comes from two settings: a single first day, and a list of weekend days
        /// that can hold any number of days.
        /// </summary>
        Task<DayOfWeek> GetFirstWeekDayAsync();
        Task<List<DayOfWeek>> GetWeekendDaysAsync();
        /// <summary>
        /// Resolves through the alias to the WorkingDay TripMode, whose members cover single-day,
        /// overnight and multiday trips.
        /// </summary>
        Task<TripMode> GetTripModeAsync();

        Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync();
        Task<ActivityBackgroundSynchronizationMode> GetActivityBackgroundSynchronizationModeAsync();
        Task<RemindSyncBeforeStartTripOption> GetRemindSyncBeforeStartTripOptionAsync();
        Task<TripEndForegroundSynchronizationOption> GetTripEndForegroundSynchronizationOptionAsync();

        Task<bool> GetAdjustBookingSheetRebatesAsync();

        Task<PaymentMode> GetPaymentModeAsync();

        Task<StartDuplicateActivitiesOption> GetStartDuplicateActivitiesOptionAsync();

        Task<bool> GetReceivableOverpaidIsAllowedAsync();
        Task<bool> GetIsCreditBlockNotificationEnabledAsync();

        Task<bool> GetIsReceivablePayersPayEnabledAsync();

        Task<bool> GetIsLockscreenProtectionRequiredAsync();

        Task<bool> GetIsPrefillBookingSheetsConfirmedQtyEnabledAsync();

        Task<CustomerModificationPermission> GetCustomerModificationPermissionAsync();

        Task<EditRouteTemplatesMode> GetEditRouteTemplatesModeAsync();
        Task<bool> GetIsUploadDataBeforeFullSyncForcedAsync();

        Task<ActivityStepValidityReminderType> GetActivityStepValidityReminderAsync();

        Task<DistributionOtherUsersOrdersAndCompensationsOption> GetDistributionOtherUsersOrdersAndCompensationsOptionAsync();

        /// <summary>
        /// These two use an Is prefix instead of Get, but they are still asynchronous getters.
        /// </summary>
        Task<bool> IsQuickOrderManualDiscountFieldAvailableAsync();
        Task<bool> IsQuickOrderInventoryFieldAvailableAsync();

        Task<OrderScreenMode> GetOrderScreenModeAsync();

        /// <summary>
        /// Returns the number of decimal places as an int; nothing in this contract limits its
        /// range.
        /// </summary>
        Task<int> GetNumberOfDecimalPlacesAsync();
        Task<bool> GetIsOrderScanCusProdCodesAllowedAsync();
        Task<bool> GetCanPayAndCancelReceivablePaymentOutsideVisitAsync();

        Task<CustomerModificationSynchronizationMode> GetCustomerModificationSynchronizationModeAsync();

        Task<DownloadSalesFolderDuringSynchronizationMode> GetDownloadSalesFolderDuringSynchronizationModeAsync();

        /// <summary>
        /// Resolves through the alias to the ShelfAudits enum, which is either monitoring detail or
        /// realograms.
        /// </summary>
        Task<MonitoringResultDefaultScreen> GetMonitoringResultDefaultScreenAsync();

        Task<bool> GetMonitoringMultimediaUploadingAsync();

        Task<bool> GetCanEditConfirmedActivityStartTimeAsync();
        Task<EnterDepositMode> GetEnterDepositModeAsync();

        Task<bool> GetCanImportPhotoToMonitoringAsync();
    }
}
