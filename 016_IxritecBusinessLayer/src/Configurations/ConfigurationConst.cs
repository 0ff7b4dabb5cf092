/*
 * Holds the string keys of configuration settings and of each setting's allowed options as
 * compile-time constants, grouped into regions that only organise the source and have no effect on
 * the compiled code. Most settings pair one base key, such as a GB_, SR_ or SYNCH_ name, with
 * option keys made from that base plus a dot and a suffix. No base key contains a dot and every
 * suffix here has exactly one, so the text before an option's dot is always its setting's key. A
 * few keys have no option constants at all. Every member is an internal const string, so each is
 * static, is visible only inside this assembly, and has its value compiled into the code that
 * refers to it.
 */
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Configurations
{
    /// <summary>
    /// Has no instance state: every member is a const, so callers reach them through the type name,
    /// for example ConfigurationConst.PauseActivityOptionYesId.
    /// </summary>
    class ConfigurationConst
    {

        #region Document settings

        #region Order Cancellation ID Range
        /// <summary>
        /// Base key for the order cancellation ID range setting, extended by the two option keys
        /// below; OrderCancellationIdRangeOptionOrderId evaluates to
        /// "GB_ORDER_STORNO_ID_RANGE.ORD_ORDERID".
        /// </summary>
        internal const string OrderCancellationIdRangeId = "GB_ORDER_STORNO_ID_RANGE";

        /// <summary>
        /// The compiler folds const-string concatenation into one literal, so editing the base on
        /// the line above changes both option values with it; each option equals base, dot, suffix.
        /// </summary>
        internal const string OrderCancellationIdRangeOptionOrderId = OrderCancellationIdRangeId + ".ORD_ORDERID";
        internal const string OrderCancellationIdRangeOptionOrderStornoId = OrderCancellationIdRangeId + ".ORD_ORDERSTORNOID";
        #endregion

        #region Compensation Cancellation ID Range
        /// <summary>
        /// Same base-dot-suffix layout as the order range, but with a different base and
        /// ORD_COMPENSATION suffixes, so "GB_COMPENSATION_STORNO_ID_RANGE.ORD_COMPENSATIONID" can
        /// never equal an order range option.
        /// </summary>
        internal const string CompensationCancellationIdRangeId = "GB_COMPENSATION_STORNO_ID_RANGE";

        internal const string CompensationCancellationIdRangeOptionCompensationId = CompensationCancellationIdRangeId + ".ORD_COMPENSATIONID";
        internal const string CompensationCancellationIdRangeOptionCompensationStornoId = CompensationCancellationIdRangeId + ".ORD_COMPENSATIONSTORNOID";
        #endregion

        #region Receivable Payment Cancellation ID Range
        /// <summary>
        /// The two options here use RP_ suffixes instead of the ORD_ suffixes of the two ranges
        /// above: "GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE.RP_ID" and
        /// "GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE.RP_STORNOID".
        /// </summary>
        internal const string ReceivablePaymentCancellationIdRangeId = "GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE";

        internal const string ReceivablePaymentCancellationIdRangeOptionPaymentId = ReceivablePaymentCancellationIdRangeId + ".RP_ID";
        internal const string ReceivablePaymentCancellationIdRangeOptionPaymentStornoId = ReceivablePaymentCancellationIdRangeId + ".RP_STORNOID";
        #endregion

        #region Compensation Predefined Price
        /// <summary>
        /// Three options follow, with the suffixes OFF, LASTORD and PRICELIST; for example
        /// CompensationPredefinedPriceOptionPricelistId is "GB_COMDEFPRICE.PRICELIST".
        /// </summary>
        internal const string CompensationPredefinedPriceId = "GB_COMDEFPRICE";

        internal const string CompensationPredefinedPriceOptionOffId = CompensationPredefinedPriceId + ".OFF";
        internal const string CompensationPredefinedPriceOptionLastordId = CompensationPredefinedPriceId + ".LASTORD";
        internal const string CompensationPredefinedPriceOptionPricelistId = CompensationPredefinedPriceId + ".PRICELIST";
        #endregion

        #region Pricing settings
        #region Round end prices to.
        /// <summary>
        /// Five options follow, with suffixes 0DD through 4DD; the member names spell them NoDD,
        /// OneDdDD, TwoDdDD, ThreeDdDD and FourDdDD, so searching by value finds an option more
        /// reliably than guessing its name.
        /// </summary>
        internal const string RoundEndPricesToId = "GB_DECIMALPLACE";

        internal const string RoundEndPricesToOptionNoDDId = RoundEndPricesToId + ".0DD";
        internal const string RoundEndPricesToOptionOneDdDDId = RoundEndPricesToId + ".1DD";
        internal const string RoundEndPricesToOptionTwoDdDDId = RoundEndPricesToId + ".2DD";
        internal const string RoundEndPricesToOptionThreeDdDDId = RoundEndPricesToId + ".3DD";
        internal const string RoundEndPricesToOptionFourDdDDId = RoundEndPricesToId + ".4DD";
        #endregion
        #region Calculate & round Discounts
        /// <summary>
        /// Three options follow. "GB_PRCCALCMODE.ROW" is a leading part of
        /// "GB_PRCCALCMODE.ROW_MINUNIT", so a starts-with test against the ROW option also accepts
        /// ROW_MINUNIT; only a whole-string comparison separates the two.
        /// </summary>
        internal const string CalculateAndRoundDiscountsId = "GB_PRCCALCMODE";

        internal const string CalculateAndRoundDiscountsOptionUnitId = CalculateAndRoundDiscountsId + ".UNIT";
        internal const string CalculateAndRoundDiscountsOptionRowId = CalculateAndRoundDiscountsId + ".ROW";
        /// <summary>
        /// Unlike its two siblings this name has no Id ending, but its value is built the same way:
        /// "GB_PRCCALCMODE.ROW_MINUNIT".
        /// </summary>
        internal const string CalculateAndRoundDiscountsOptionPerRowToMinUnit = CalculateAndRoundDiscountsId + ".ROW_MINUNIT";
        #endregion
        #region Product Prices Include VAT
        /// <summary>
        /// Two options, YES and NO, giving "GB_PRICEINCVAT.YES" and "GB_PRICEINCVAT.NO".
        /// </summary>
        internal const string ProductPricesIncludeVATId = "GB_PRICEINCVAT";

        internal const string ProductPricesIncludeVATOptionYesId = ProductPricesIncludeVATId + ".YES";
        internal const string ProductPricesIncludeVATOptionNoId = ProductPricesIncludeVATId + ".NO";
        #endregion
        #region Round Row Discounts
        /// <summary>
        /// Uses the same five suffixes, 0DD to 4DD, as RoundEndPricesToId but a different base, so
        /// "GB_ROWDISCROUND.2DD" and "GB_DECIMALPLACE.2DD" are distinct values even though both end
        /// in .2DD.
        /// </summary>
        internal const string RoundRowDiscountsId = "GB_ROWDISCROUND";

        internal const string RoundRowDiscountsOptionNoDDId = RoundRowDiscountsId + ".0DD";
        internal const string RoundRowDiscountsOptionOneDDId = RoundRowDiscountsId + ".1DD";
        internal const string RoundRowDiscountsOptionTwoDDId = RoundRowDiscountsId + ".2DD";
        internal const string RoundRowDiscountsOptionThreeDDId = RoundRowDiscountsId + ".3DD";
        internal const string RoundRowDiscountsOptionFourDDId = RoundRowDiscountsId + ".4DD";
        #endregion
        #region PROP_CENTIME_ROUNDING
        /// <summary>
        /// Six options follow: 0DD, HALF1DD, 1DD, HALF2DD, 2DD and 4DD. Unlike the price and row
        /// discount rounding settings above, this setting has no 3DD option and adds two HALF
        /// variants.
        /// </summary>
        internal const string CentRoundingId = "GB_TDROUND";

        internal const string CentRoundingOptionNoDDId = CentRoundingId + ".0DD";
        internal const string CentRoundingOptionHalfOneDDId = CentRoundingId + ".HALF1DD";
        internal const string CentRoundingOptionOneDDId = CentRoundingId + ".1DD";
        internal const string CentRoundingOptionHalfTwoDDId = CentRoundingId + ".HALF2DD";
        internal const string CentRoundingOptionTwoDDId = CentRoundingId + ".2DD";
        internal const string CentRoundingOptionFourDDId = CentRoundingId + ".4DD";
        #endregion
        #region Centime Rounding for return (PROP_CENTIME_ROUND_RETURN)
        /// <summary>
        /// Three options, NONE, 0VAT and RECENTVAT; the member holding the second is named with the
        /// letter O, while its value uses the digit zero: "GB_VANDSROUND.0VAT".
        /// </summary>
        internal const string CentRoundingForPPId = "GB_VANDSROUND";

        internal const string CentRoundingForPPOptionNoneId = CentRoundingForPPId + ".NONE";
        internal const string CentRoundingForPPOptionOVatId = CentRoundingForPPId + ".0VAT";
        internal const string CentRoundingForPPOptionRecentVatId = CentRoundingForPPId + ".RECENTVAT";
        #endregion
        #region GB_VATROUND
        /// <summary>
        /// "GB_VATROUND" is also the leading part of the next base, "GB_VATROUNDMODE", so a value
        /// such as "GB_VATROUNDMODE.ROW" starts with RoundVATToId; checking against the base plus
        /// its dot, "GB_VATROUND.", keeps the two settings apart.
        /// </summary>
        internal const string RoundVATToId = "GB_VATROUND";

        /// <summary>
        /// Five options: 0DD, HALF1DD, 1DD, 2DD and 4DD. This setting has HALF1DD but, unlike the
        /// cent rounding setting above, no HALF2DD.
        /// </summary>
        internal const string RoundVATToOptionNoDDId = RoundVATToId + ".0DD";
        internal const string RoundVATToOptionHalfOneDDId = RoundVATToId + ".HALF1DD";
        internal const string RoundVATToOptionOneDDId = RoundVATToId + ".1DD";
        internal const string RoundVATToOptionTwoDDId = RoundVATToId + ".2DD";
        internal const string RoundVATToOptionFourDDId = RoundVATToId + ".4DD";
        #endregion
        #region GB_VATROUNDMODE
        /// <summary>
        /// Two options, ROW and RECEIPT; the second member's name is spelled Receipit as it stands,
        /// while its value is "GB_VATROUNDMODE.RECEIPT".
        /// </summary>
        internal const string RoundVATAsId = "GB_VATROUNDMODE";

        internal const string RoundVATAsOptionRowId = RoundVATAsId + ".ROW";
        internal const string RoundVATAsOptionReceipitId = RoundVATAsId + ".RECEIPT";
        #endregion
        #region GB_PRCDATE
        /// <summary>
        /// This group drops the Id ending from both the base and the option names;
        /// PricingDateDeliveryDate evaluates to "GB_PRCDATE.DELIVERY_DATE".
        /// </summary>
        internal const string PricingDate = "GB_PRCDATE";

        internal const string PricingDateDeliveryDate = PricingDate + ".DELIVERY_DATE";
        internal const string PricingDateCreationDate = PricingDate + ".CREATION_DATE";
        #endregion
        #endregion
        #region GB_GPSTRACKING
        /// <summary>
        /// Two options, ENABLED and DISABLED, giving "GB_GPSTRACKING.ENABLED" and
        /// "GB_GPSTRACKING.DISABLED".
        /// </summary>
        internal const string GpsTrackingId = "GB_GPSTRACKING";

        internal const string GpsTrackingEnabledId = GpsTrackingId + ".ENABLED";
        internal const string GpsTrackingDisabledId = GpsTrackingId + ".DISABLED";
        #endregion
        #region GB_DEFMSGDURATION
        /// <summary>
        /// No option constants are declared for this key, so this class gives no list of the values
        /// it may take.
        /// </summary>
        internal const string DefaultMessageDurationId = "GB_DEFMSGDURATION";
        #endregion
        #region Workstart and end time
        /// <summary>
        /// Two separate keys, each complete on its own; as with DefaultMessageDurationId, no option
        /// constants are built from either of them.
        /// </summary>
        internal const string WorkStartId = "GB_WORKST";
        internal const string WorkEndId = "GB_WORKEND";
        #endregion
        #region GB_SHAREOFSHELFHIERARCHY
        /// <summary>
        /// Fourteen options follow: a brand one, a category one and twelve codelist ones.
        /// ".PRODUCT_CODELIST_1" is a leading part of the _10, _11 and _12 values, so
        /// "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_12" starts with
        /// MonitoringHierarchyTypeCodelist1, and only a whole-string comparison tells them apart.
        /// </summary>
        internal const string MonitoringHierarchyType = "GB_SHAREOFSHELFHIERARCHY";

        internal const string MonitoringHierarchyTypeBrand = MonitoringHierarchyType + ".BRAND_HIERARCHY";
        internal const string MonitoringHierarchyTypeCategory = MonitoringHierarchyType + ".CATEGORY_HIERARCHY";
        /// <summary>
        /// The number in each codelist name matches the number at the end of its value, from 1 here
        /// to 12 at the end of the group.
        /// </summary>
        internal const string MonitoringHierarchyTypeCodelist1 = MonitoringHierarchyType + ".PRODUCT_CODELIST_1";
        internal const string MonitoringHierarchyTypeCodelist2 = MonitoringHierarchyType + ".PRODUCT_CODELIST_2";
        internal const string MonitoringHierarchyTypeCodelist3 = MonitoringHierarchyType + ".PRODUCT_CODELIST_3";
        internal const string MonitoringHierarchyTypeCodelist4 = MonitoringHierarchyType + ".PRODUCT_CODELIST_4";
        internal const string MonitoringHierarchyTypeCodelist5 = MonitoringHierarchyType + ".PRODUCT_CODELIST_5";
        internal const string MonitoringHierarchyTypeCodelist6 = MonitoringHierarchyType + ".PRODUCT_CODELIST_6";
        internal const string MonitoringHierarchyTypeCodelist7 = MonitoringHierarchyType + ".PRODUCT_CODELIST_7";
        internal const string MonitoringHierarchyTypeCodelist8 = MonitoringHierarchyType + ".PRODUCT_CODELIST_8";
        internal const string MonitoringHierarchyTypeCodelist9 = MonitoringHierarchyType + ".PRODUCT_CODELIST_9";
        internal const string MonitoringHierarchyTypeCodelist10 = MonitoringHierarchyType + ".PRODUCT_CODELIST_10";
        internal const string MonitoringHierarchyTypeCodelist11 = MonitoringHierarchyType + ".PRODUCT_CODELIST_11";
        internal const string MonitoringHierarchyTypeCodelist12 = MonitoringHierarchyType + ".PRODUCT_CODELIST_12";
        #endregion
        #region GB_ACTTIMESPLIT
        /// <summary>
        /// Three options, NO, MANUAL and AUTO; the option names have no Id ending, so
        /// ActivityTimeSplitAuto is "GB_ACTTIMESPLIT.AUTO".
        /// </summary>
        internal const string ActivityTimeSplitId = "GB_ACTTIMESPLIT";

        internal const string ActivityTimeSplitNo = ActivityTimeSplitId + ".NO";
        internal const string ActivityTimeSplitManual = ActivityTimeSplitId + ".MANUAL";
        internal const string ActivityTimeSplitAuto = ActivityTimeSplitId + ".AUTO";
        #endregion
        #endregion

        #region GB_ADJUSTASSETSAFTERAUDIT
        /// <summary>
        /// Declared after the Document settings region has closed; a region changes neither the
        /// value nor the access of a member, so this constant works like all the others.
        /// </summary>
        internal const string AdjustPosMaterialAfterAuditId = "GB_ADJUSTASSETSAFTERAUDIT";

        internal const string AdjustPosMaterialAfterAuditEnabledId = AdjustPosMaterialAfterAuditId + ".ENABLED";
        internal const string AdjustPosMaterialAfterAuditDisabledId = AdjustPosMaterialAfterAuditId + ".DISABLED";
        #endregion

        #region GB_SHOWACTTIME
        /// <summary>
        /// Each option below sits in a nested region of its own, but the regions only group source
        /// lines; the values are still this base plus ".YES" or ".NO".
        /// </summary>
        internal const string ShowTimeTrackingId = "GB_SHOWACTTIME";

        #region Option Yes
        internal const string ShowTimeTrackingYesId = ShowTimeTrackingId + ".YES";
        #endregion

        #region Option No
        internal const string ShowTimeTrackingNoId = ShowTimeTrackingId + ".NO";
        #endregion
        #endregion

        #region Permissions
        #region Payment cancellation (within activity)
        #region Base value
        /// <summary>
        /// Nine options follow. The number in each region title is not the day count: the region
        /// titled Option 4 holds ".5DAYAFTER" and the one titled Option 9 holds ".31DAYAFTER". The
        /// day options use 1, 3, 5, 7, 14, 21, 28 and 31.
        /// </summary>
        internal const string PaymentCancellationId = "SR_PAYMENTCANC";
        #endregion

        #region Option 1 - Not allowed at all
        /// <summary>
        /// The one option here without a day count; its value is "SR_PAYMENTCANC.DISABLED".
        /// </summary>
        internal const string PaymentCancellationDisabled = PaymentCancellationId + ".DISABLED";
        #endregion

        #region Option 2 - Allowed for x days after payment
        internal const string PaymentCancellation1DayAfter = PaymentCancellationId + ".1DAYAFTER";
        #endregion

        #region Option 3 - Allowed for x days after payment
        /// <summary>
        /// "SR_PAYMENTCANC.3DAYAFTER" and "SR_PAYMENTCANC.31DAYAFTER" share their text only up to
        /// the 3; the next characters, D and 1, differ, so neither value is a leading part of the
        /// other.
        /// </summary>
        internal const string PaymentCancellation3DayAfter = PaymentCancellationId + ".3DAYAFTER";
        #endregion

        #region Option 4 - Allowed for x days after payment
        internal const string PaymentCancellation5DayAfter = PaymentCancellationId + ".5DAYAFTER";
        #endregion

        #region Option 5 - Allowed for x days after payment
        internal const string PaymentCancellation7DayAfter = PaymentCancellationId + ".7DAYAFTER";
        #endregion

        #region Option 6 - Allowed for x days after payment
        /// <summary>
        /// "SR_PAYMENTCANC.14DAYAFTER" likewise differs from "SR_PAYMENTCANC.1DAYAFTER" right after
        /// the 1, so a starts-with test on one does not match the other.
        /// </summary>
        internal const string PaymentCancellation14DayAfter = PaymentCancellationId + ".14DAYAFTER";
        #endregion

        #region Option 7 - Allowed for x days after payment
        internal const string PaymentCancellation21DayAfter = PaymentCancellationId + ".21DAYAFTER";
        #endregion

        #region Option 8 - Allowed for x days after payment
        internal const string PaymentCancellation28DayAfter = PaymentCancellationId + ".28DAYAFTER";
        #endregion

        #region Option 9 - Allowed for x days after payment
        internal const string PaymentCancellation31DayAfter = PaymentCancellationId + ".31DAYAFTER";
        #endregion
        #endregion

        #region SYNCH_MON_DAYS
        /// <summary>
        /// A standalone key with no option constants; it carries the SYNCH_ prefix of the
        /// Synchronization group further down but is declared outside that region.
        /// </summary>
        internal const string SyncMonDaysId = "SYNCH_MON_DAYS";
        #endregion
        #region Driver Logs
        #region Base value
        /// <summary>
        /// Two options, FREE and MANDATORY; neither the base nor the option names end in Id, and
        /// DriversLogModeMandatory is "SR_DRIVER_LOG_MODE.MANDATORY".
        /// </summary>
        internal const string DriversLogMode = "SR_DRIVER_LOG_MODE";
        #endregion
        #region Option 1 - Drivers Log Record is free to insert / skip (Recommended when Route Plan is not used)
        internal const string DriversLogModeFree = DriversLogMode + ".FREE";
        #endregion
        #region Option 2 - Drivers Log Record is mandatory to insert (Recommended when Route Plan is used)
        internal const string DriversLogModeMandatory = DriversLogMode + ".MANDATORY";
        #endregion
        #endregion

        #region GB_FIRSTWEEKDAY
        /// <summary>
        /// Three options: MONDAY, SATURDAY and SUNDAY.
        /// </summary>
        internal const string FirstWeekDay = "GB_FIRSTWEEKDAY";

        internal const string FirstWeekDayMonday = FirstWeekDay + ".MONDAY";
        internal const string FirstWeekDaySaturday = FirstWeekDay + ".SATURDAY";
        internal const string FirstWeekDaySunday = FirstWeekDay + ".SUNDAY";
        #endregion
        #region GB_WEEKENDDAYS
        /// <summary>
        /// Four options follow. ".FRIDAY" is a leading part of ".FRIDAYSATURDAY", so
        /// "GB_WEEKENDDAYS.FRIDAYSATURDAY" starts with WeekendDaysFriday and only a whole-string
        /// comparison separates them.
        /// </summary>
        internal const string WeekendDays = "GB_WEEKENDDAYS";

        internal const string WeekendDaysFriday = WeekendDays + ".FRIDAY";
        internal const string WeekendDaysFridayAndSaturday = WeekendDays + ".FRIDAYSATURDAY";
        internal const string WeekendDaysSaturdayAndSunday = WeekendDays + ".SATURDAYSUNDAY";
        internal const string WeekendDaysSunday = WeekendDays + ".SUNDAY";
        #endregion
        #region SR_TRIP_MODE
        /// <summary>
        /// Seven options follow. ".SINGLE_DAY" is a leading part of ".SINGLE_DAY_ONE_TRIP_A_DAY",
        /// so the same starts-with overlap exists between TripModeSingleDay and
        /// TripModeSingleDayOneTripPerDay.
        /// </summary>
        internal const string TripMode = "SR_TRIP_MODE";

        /// <summary>
        /// The name ends in OneTripPerDay while the value ends in ONE_TRIP_A_DAY; code comparing
        /// values must use the value text, not the name.
        /// </summary>
        internal const string TripModeSingleDayOneTripPerDay = TripMode + ".SINGLE_DAY_ONE_TRIP_A_DAY";
        internal const string TripModeSingleDay = TripMode + ".SINGLE_DAY";
        /// <summary>
        /// The CONSIDERED and NOT_CONSIDERED pairs share text up to "START_DAY_TIME_" and then
        /// differ, so neither value of a pair is a leading part of the other.
        /// </summary>
        internal const string TripModeOvernightStartDayTimeConsidered = TripMode + ".OVERNIGHT_START_DAY_TIME_CONSIDERED";
        internal const string TripModeOvernightStartDayTimeNotConsidered = TripMode + ".OVERNIGHT_START_DAY_TIME_NOT_CONSIDERED";
        internal const string TripModeMultidayStartDayTimeConsidered = TripMode + ".MULTIDAY_START_DAY_TIME_CONSIDERED";
        internal const string TripModeMultidayStartDayTimeNotConsidered = TripMode + ".MULTIDAY_START_DAY_TIME_NOT_CONSIDERED";
        internal const string TripModeOvernightFullNextDay = TripMode + ".OVERNIGHT_FULL_NEXT_DAY";
        #endregion
        #region Activity Listing
        /// <summary>
        /// Two options, GLOBAL and STSPECIFIC. The same suffixes appear under OutgoingPaymentMode,
        /// but the bases differ, so "GB_LISTINGMODE.GLOBAL" never equals
        /// "GB_OUTGOINGPAYMENTMODE.GLOBAL".
        /// </summary>
        internal const string ListingMode = "GB_LISTINGMODE";

        #region Global
        internal const string ListingModeGlobal = ListingMode + ".GLOBAL";
        #endregion
        #region Sales Team Dependent
        internal const string ListingModeSalesTeamDependent = ListingMode + ".STSPECIFIC";
        #endregion
        #endregion
        #region GB_ADJUSTBOOKINGSHEETREBATES
        /// <summary>
        /// Two options, ENABLED and DISABLED, under a base with no Id ending.
        /// </summary>
        internal const string AdjustBookingSheetRebates = "GB_ADJUSTBOOKINGSHEETREBATES";

        internal const string AdjustBookingSheetRebatesEnabled = AdjustBookingSheetRebates + ".ENABLED";
        internal const string AdjustBookingSheetRebatesDisabled = AdjustBookingSheetRebates + ".DISABLED";
        #endregion

        #region Synchronization
        #region Automatic background synchronization mode (SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION)
        /// <summary>
        /// Four options follow: DISABLED, ALL_BY_WIFI_ONLY, DATA_BY_ANY_BLOBS_BY_WIFI and
        /// ALL_BY_ANY.
        /// </summary>
        internal const string AutomaticBackgroundSynchronization = "SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION";

        internal const string AutomaticBackgroundSynchronizationDisabled = AutomaticBackgroundSynchronization + ".DISABLED";
        internal const string AutomaticBackgroundSynchronizationAllByWifiOnly = AutomaticBackgroundSynchronization + ".ALL_BY_WIFI_ONLY";
        internal const string AutomaticBackgroundSynchronizationDataByAnyBlobsByWifi = AutomaticBackgroundSynchronization + ".DATA_BY_ANY_BLOBS_BY_WIFI";
        internal const string AutomaticBackgroundSynchronizationAllByAny = AutomaticBackgroundSynchronization + ".ALL_BY_ANY";
        #endregion
        #region Mode for background synchronizations of finished activities (SYNCH_ACTIVITY_BACKGROUND_SYNCH_MODE)
        /// <summary>
        /// Two options, NORMAL and UPLOAD_ONLY.
        /// </summary>
        internal const string ActivityAutomaticBackgroundSynchronizationMode = "SYNCH_ACTIVITY_BACKGROUND_SYNCH_MODE";

        internal const string ActivityAutomaticBackgroundSynchronizationModeNormal = ActivityAutomaticBackgroundSynchronizationMode + ".NORMAL";
        internal const string ActivityAutomaticBackgroundSynchronizationModeUploadOnly = ActivityAutomaticBackgroundSynchronizationMode + ".UPLOAD_ONLY";
        #endregion
        #region Trip start synchronization reminder (SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER)
        /// <summary>
        /// Ten options follow. The numbered members take the digits 1 to 6 as their whole suffix,
        /// so TripStartSynchronizationReminderThree is
        /// "SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.3". ".FORCED" is a leading part of
        /// ".FORCED_SUCCESSFUL", so those two need a whole-string comparison.
        /// </summary>
        internal const string TripStartSynchronizationReminder = "SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER";

        internal const string TripStartSynchronizationReminderDisabled = TripStartSynchronizationReminder + ".DISABLED";
        internal const string TripStartSynchronizationReminderToday = TripStartSynchronizationReminder + ".TODAY";
        internal const string TripStartSynchronizationReminderOne = TripStartSynchronizationReminder + ".1";
        internal const string TripStartSynchronizationReminderTwo = TripStartSynchronizationReminder + ".2";
        internal const string TripStartSynchronizationReminderThree = TripStartSynchronizationReminder + ".3";
        internal const string TripStartSynchronizationReminderFour = TripStartSynchronizationReminder + ".4";
        internal const string TripStartSynchronizationReminderFive = TripStartSynchronizationReminder + ".5";
        internal const string TripStartSynchronizationReminderSix = TripStartSynchronizationReminder + ".6";
        internal const string TripStartSynchronizationReminderForced = TripStartSynchronizationReminder + ".FORCED";
        internal const string TripStartSynchronizationReminderForcedSuccessful = TripStartSynchronizationReminder + ".FORCED_SUCCESSFUL";
        #endregion
        #region Trip end forground synchronization (SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION)
        /// <summary>
        /// Three options: DISABLED, PROPOSED and FORCED.
        /// </summary>
        internal const string TripEndForegroundSynchronization = "SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION";

        internal const string TripEndForegroundSynchronizationDisabled = TripEndForegroundSynchronization + ".DISABLED";
        internal const string TripEndForegroundSynchronizationProposed = TripEndForegroundSynchronization + ".PROPOSED";
        internal const string TripEndForegroundSynchronizationForced = TripEndForegroundSynchronization + ".FORCED";
        #endregion
        #region Distribution of other users orders and barter (SYNCH_OTH_ORDR)
        /// <summary>
        /// Three options; the member names end in FollowTerritory, FollowCreator and
        /// FollowCustomer, while the suffixes are just TERRITORY, CREATOR and CUSTOMER.
        /// </summary>
        internal const string DistributionOtherUsersOrdersAndCompensations = "SYNCH_OTH_ORDR";

        internal const string DistributionOtherUsersOrdersAndCompensationsFollowTerritory = DistributionOtherUsersOrdersAndCompensations + ".TERRITORY";
        internal const string DistributionOtherUsersOrdersAndCompensationsFollowCreator = DistributionOtherUsersOrdersAndCompensations + ".CREATOR";
        internal const string DistributionOtherUsersOrdersAndCompensationsFollowCustomer = DistributionOtherUsersOrdersAndCompensations + ".CUSTOMER";
        #endregion
        #endregion

        #region Assets and Stock
        #region Give assets with serial number & quantity (SR_GIVE_ASSETS_WITH_SERIAL_NUMBER)
        /// <summary>
        /// The four give and take asset permissions each have the same three suffixes, DISABLED,
        /// REQUEST and MOVEMENT, so an option is identified only through its base.
        /// "SR_GIVE_ASSETS_WITH_SERIAL_NUMBER" is not a leading part of the WITHOUT base, because
        /// the character after WITH is an underscore in one and O in the other.
        /// </summary>
        internal const string GiveAssetsWithSerialNumberPermission = "SR_GIVE_ASSETS_WITH_SERIAL_NUMBER";

        internal const string GiveAssetsWithSerialNumberPermissionDisabled = GiveAssetsWithSerialNumberPermission + ".DISABLED";
        internal const string GiveAssetsWithSerialNumberPermissionRequest = GiveAssetsWithSerialNumberPermission + ".REQUEST";
        internal const string GiveAssetsWithSerialNumberPermissionMovement = GiveAssetsWithSerialNumberPermission + ".MOVEMENT";
        #endregion
        #region Give assets without serial number & with quantity (SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER)
        internal const string GiveAssetsWithoutSerialNumberPermission = "SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER";

        internal const string GiveAssetsWithoutSerialNumberPermissionDisabled = GiveAssetsWithoutSerialNumberPermission + ".DISABLED";
        internal const string GiveAssetsWithoutSerialNumberPermissionRequest = GiveAssetsWithoutSerialNumberPermission + ".REQUEST";
        internal const string GiveAssetsWithoutSerialNumberPermissionMovement = GiveAssetsWithoutSerialNumberPermission + ".MOVEMENT";
        #endregion
        #region Take assets with serial number & quantity (SR_TAKE_ASSETS_WITH_SERIAL_NUMBER)
        /// <summary>
        /// Same three-option layout as the give permissions above; the take and give values differ
        /// only in their bases, for example "SR_TAKE_ASSETS_WITH_SERIAL_NUMBER.REQUEST".
        /// </summary>
        internal const string TakeAssetsWithSerialNumberPermission = "SR_TAKE_ASSETS_WITH_SERIAL_NUMBER";

        internal const string TakeAssetsWithSerialNumberPermissionDisabled = TakeAssetsWithSerialNumberPermission + ".DISABLED";
        internal const string TakeAssetsWithSerialNumberPermissionRequest = TakeAssetsWithSerialNumberPermission + ".REQUEST";
        internal const string TakeAssetsWithSerialNumberPermissionMovement = TakeAssetsWithSerialNumberPermission + ".MOVEMENT";
        #endregion
        #region Take assets without serial number & with quantity (SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER)
        internal const string TakeAssetsWithoutSerialNumberPermission = "SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER";

        internal const string TakeAssetsWithoutSerialNumberPermissionDisabled = TakeAssetsWithoutSerialNumberPermission + ".DISABLED";
        internal const string TakeAssetsWithoutSerialNumberPermissionRequest = TakeAssetsWithoutSerialNumberPermission + ".REQUEST";
        internal const string TakeAssetsWithoutSerialNumberPermissionMovement = TakeAssetsWithoutSerialNumberPermission + ".MOVEMENT";
        #endregion
        #region Trade asset audit (SR_TRADE_ASSET_AUDIT)
        /// <summary>
        /// Four options follow. ".NORMAL" is a leading part of ".NORMALBLIND", and this base is
        /// itself a leading part of the next one, "SR_TRADE_ASSET_AUDIT_PARTIAL", so starts-with
        /// checks here can match options of either setting.
        /// </summary>
        internal const string TradeAssetAuditPermission = "SR_TRADE_ASSET_AUDIT";
        
        internal const string TradeAssetAuditPermissionDisabled = TradeAssetAuditPermission + ".DISABLED";
        internal const string TradeAssetAuditPermissionBlind = TradeAssetAuditPermission + ".BLIND";
        internal const string TradeAssetAuditPermissionNormal = TradeAssetAuditPermission + ".NORMAL";
        internal const string TradeAssetAuditPermissionNormalBlind = TradeAssetAuditPermission + ".NORMALBLIND";
        #endregion
        #region Trade Assets Audit Partial status (SR_TRADE_ASSET_AUDIT_PARTIAL)
        /// <summary>
        /// Two options, ENABLED and DISABLED; the base name reuses the TradeAssetAuditPermission
        /// wording, but the value is a separate key.
        /// </summary>
        internal const string TradeAssetAuditPermissionPartial = "SR_TRADE_ASSET_AUDIT_PARTIAL";
        
        internal const string TradeAssetAuditPermissionPartialEnabled = TradeAssetAuditPermissionPartial + ".ENABLED";
        internal const string TradeAssetAuditPermissionPartialDisabled = TradeAssetAuditPermissionPartial + ".DISABLED";
        #endregion
        #endregion

        #region Edit of not finalized independent orders anytime (SR_EDIT_FINAL_ORDER)
        /// <summary>
        /// Five options follow: DISABLED, MINE_UNTIL_CUTOFF, MINE_UNTIL_SYNCH, ALL_UNTIL_CUTOFF and
        /// ANYTIME. The member names say MyOnly where the values say MINE.
        /// </summary>
        internal const string EditFinalOrderPermission = "SR_EDIT_FINAL_ORDER";

        internal const string EditFinalOrderPermissionDisabled = EditFinalOrderPermission + ".DISABLED";
        internal const string EditFinalOrderPermissionMyOnlyUntilCutoff = EditFinalOrderPermission + ".MINE_UNTIL_CUTOFF";
        internal const string EditFinalOrderPermissionMyOnlyUntilSync = EditFinalOrderPermission + ".MINE_UNTIL_SYNCH";
        internal const string EditFinalOrderPermissionAllUntilCutoff = EditFinalOrderPermission + ".ALL_UNTIL_CUTOFF";
        internal const string EditFinalOrderPermissionAnytime = EditFinalOrderPermission + ".ANYTIME";
        #endregion
        #region Inventory Adjustments
        #region Inventory Adjustment In (SR_INVENTORY_ADJUSTMENT_IN)
        /// <summary>
        /// Two options, DISABLED and ENABLED; the adjustment out setting below has the same pair
        /// under its own base.
        /// </summary>
        internal const string InventoryAdjustmentIn = "SR_INVENTORY_ADJUSTMENT_IN";

        internal const string InventoryAdjustmentInDisabled = InventoryAdjustmentIn + ".DISABLED";
        internal const string InventoryAdjustmentInEnabled = InventoryAdjustmentIn + ".ENABLED";
        #endregion
        #region Inventory Adjustment Out (SR_INVENTORY_ADJUSTMENT_OUT)
        internal const string InventoryAdjustmentOut = "SR_INVENTORY_ADJUSTMENT_OUT";

        internal const string InventoryAdjustmentOutDisabled = InventoryAdjustmentOut + ".DISABLED";
        internal const string InventoryAdjustmentOutEnabled = InventoryAdjustmentOut + ".ENABLED";
        #endregion
        #endregion
        #region Offline order creation outside visits (SR_CREATE_ORDER_OUTSIDE_VISIT)
        /// <summary>
        /// Two options, DISABLED and ENABLED.
        /// </summary>
        internal const string CreateOrderOutsideVisit = "SR_CREATE_ORDER_OUTSIDE_VISIT";

        internal const string CreateOrderOutsideVisitDisabled = CreateOrderOutsideVisit + ".DISABLED";
        internal const string CreateOrderOutsideVisitEnabled = CreateOrderOutsideVisit + ".ENABLED";
        #endregion
        #region GB_OUTGOINGPAYMENTMODE
        /// <summary>
        /// Two options, STSPECIFIC and GLOBAL, declared in the reverse order from ListingMode;
        /// member order has no effect on the values.
        /// </summary>
        internal const string OutgoingPaymentMode = "GB_OUTGOINGPAYMENTMODE";

        internal const string OutgoingPaymentModeSalesTeamSpecific = OutgoingPaymentMode + ".STSPECIFIC";
        internal const string OutgoingPaymentModeGlobal = OutgoingPaymentMode + ".GLOBAL";
        #endregion
        #region Start the same activity simultaneously (SR_START_DUPLICATE_ACTIVITIES)
        /// <summary>
        /// Three options. The PROHIBIT_STARTING suffix is also used by
        /// StartTripOnNonWorkingDayProhibited, but the two values differ by base.
        /// </summary>
        internal const string StartDuplicateActivities = "SR_START_DUPLICATE_ACTIVITIES";

        internal const string StartDuplicateActivitiesDisabled = StartDuplicateActivities + ".DISABLED";
        internal const string StartDuplicateActivitiesWarnButAllow = StartDuplicateActivities + ".WARN_BUT_ALLOW";
        internal const string StartDuplicateActivitiesProhibit = StartDuplicateActivities + ".PROHIBIT_STARTING";
        #endregion
        #region Assigning and monitoring other users tasks (SR_ASSIGN_TASKS_TO_OTHER_USERS)
        /// <summary>
        /// Two options, DISABLED and ENABLED.
        /// </summary>
        internal const string AssignTasksToOtherUsers = "SR_ASSIGN_TASKS_TO_OTHER_USERS";

        internal const string AssignTasksToOtherUsersDisabled = AssignTasksToOtherUsers + ".DISABLED";
        internal const string AssignTasksToOtherUsersEnabled = AssignTasksToOtherUsers + ".ENABLED";
        #endregion
        #region Receivables overpaid (GB_ALLOW_RECEIVABLE_OVERPAYMENT)
        /// <summary>
        /// Two options; the names say Allowed and NotAllowed, while the values end in ".YES" and
        /// ".NO".
        /// </summary>
        internal const string ReceivableOverpaid = "GB_ALLOW_RECEIVABLE_OVERPAYMENT";

        internal const string ReceivableOverpaidAllowed = ReceivableOverpaid + ".YES";
        internal const string ReceivableOverpaidNotAllowed = ReceivableOverpaid + ".NO";
        #endregion
        #region Pay for other users receivables (SR_PAY_PAYERS_RECEIVABLE)
        /// <summary>
        /// Two options, DISABLED and ENABLED.
        /// </summary>
        internal const string ReceivablePayersPay = "SR_PAY_PAYERS_RECEIVABLE";

        internal const string ReceivablePayersPayDisabled = ReceivablePayersPay + ".DISABLED";
        internal const string ReceivablePayersPayEnabled = ReceivablePayersPay + ".ENABLED";
        #endregion
        #region Defualt safety radius (GB_DEF_SAFETY_RADIUS)
        /// <summary>
        /// Eight options follow. The seven numeric suffixes repeat the number in the member name.
        /// ".20" is a leading part of ".200" and ".50" of ".500", so "GB_DEF_SAFETY_RADIUS.200"
        /// starts with DefaultSafetyRadiusOption20MetersId and needs a whole-string comparison.
        /// </summary>
        internal const string DefaultSafetyRadiusId = "GB_DEF_SAFETY_RADIUS";

        internal const string DefaultSafetyRadiusOption20MetersId = DefaultSafetyRadiusId + ".20";
        internal const string DefaultSafetyRadiusOption30MetersId = DefaultSafetyRadiusId + ".30";
        internal const string DefaultSafetyRadiusOption50MetersId = DefaultSafetyRadiusId + ".50";
        internal const string DefaultSafetyRadiusOption100MetersId = DefaultSafetyRadiusId + ".100";
        internal const string DefaultSafetyRadiusOption150MetersId = DefaultSafetyRadiusId + ".150";
        internal const string DefaultSafetyRadiusOption200MetersId = DefaultSafetyRadiusId + ".200";
        internal const string DefaultSafetyRadiusOption500MetersId = DefaultSafetyRadiusId + ".500";
        /// <summary>
        /// This member puts None before Option in its name, unlike the numeric options above; its
        /// value is "GB_DEF_SAFETY_RADIUS.NONE".
        /// </summary>
        internal const string DefaultSafetyRadiusNoneOptionId = DefaultSafetyRadiusId + ".NONE";
        #endregion
        #region Start activity out of Position (SR_START_ACTIVITY_OUT_OF_GPS_POSITION)
        /// <summary>
        /// Three options. ".CAN_START" is a leading part of ".CAN_START_WITH_WARNING", so a
        /// starts-with test on the CAN_START option also accepts the warning option.
        /// </summary>
        internal const string StartActivityOutOfPositionId = "SR_START_ACTIVITY_OUT_OF_GPS_POSITION";

        internal const string StartActivityOutOfPositionOptionCannotStartId = StartActivityOutOfPositionId + ".CANNOT_START";
        internal const string StartActivityOutOfPositionOptionCanStartWithWarningId = StartActivityOutOfPositionId + ".CAN_START_WITH_WARNING";
        internal const string StartActivityOutOfPositionOptionCanStartId = StartActivityOutOfPositionId + ".CAN_START";
        #endregion
        #region Finish Activity out of Position (SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION)
        /// <summary>
        /// Same three-option layout as the start setting, with FINISH in the values, and the same
        /// overlap: ".CAN_FINISH" is a leading part of ".CAN_FINISH_WITH_WARNING".
        /// </summary>
        internal const string EndActivityOutOfPositionId = "SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION";

        internal const string EndActivityOutOfPositionOptionCannotEndId = EndActivityOutOfPositionId + ".CANNOT_FINISH";
        internal const string EndActivityOutOfPositionOptionCanEndWithWarningId = EndActivityOutOfPositionId + ".CAN_FINISH_WITH_WARNING";
        internal const string EndActivityOutOfPositionOptionCanEndId = EndActivityOutOfPositionId + ".CAN_FINISH";
        #endregion
        #region Edit Existing Customer GPS Position (SR_EDITCUSTOMERGPS)
        /// <summary>
        /// Two options, ALLOW and DENY.
        /// </summary>
        internal const string EditCustomerGPSId = "SR_EDITCUSTOMERGPS";

        internal const string EditCustomerGPSOptionAllowId = EditCustomerGPSId + ".ALLOW";
        internal const string EditCustomerGPSOptionDenyId = EditCustomerGPSId + ".DENY";
        #endregion
        #region Start trip on non-working day (SR_START_TRIP_ON_NON_WORKING_DAY)
        /// <summary>
        /// Two options, ALLOW and PROHIBIT_STARTING; the names say Allowed and Prohibited.
        /// </summary>
        internal const string StartTripOnNonWorkingDay = "SR_START_TRIP_ON_NON_WORKING_DAY";

        internal const string StartTripOnNonWorkingDayAllowed = StartTripOnNonWorkingDay + ".ALLOW";
        internal const string StartTripOnNonWorkingDayProhibited = StartTripOnNonWorkingDay + ".PROHIBIT_STARTING";
        #endregion
        #region Credit block notification (SR_CREDIT_BLOCK_NOTIFICATION)
        /// <summary>
        /// Two options, ENABLED and DISABLED.
        /// </summary>
        internal const string CreditBlockNotificationId = "SR_CREDIT_BLOCK_NOTIFICATION";

        internal const string CreditBlockNotificationEnabled = CreditBlockNotificationId + ".ENABLED";
        internal const string CreditBlockNotificationDisabled = CreditBlockNotificationId + ".DISABLED";
        #endregion
        #region Photo upload from form answer (SR_UPLOAD_PHOTO_AS_FORM_ANSWER)
        /// <summary>
        /// Two options, ENABLED and DISABLED.
        /// </summary>
        internal const string UploadPhotoAsFormAnswer = "SR_UPLOAD_PHOTO_AS_FORM_ANSWER";

        internal const string UploadPhotoAsFormAnswerEnabled = UploadPhotoAsFormAnswer + ".ENABLED";
        internal const string UploadPhotoAsFormAnswerDisabled = UploadPhotoAsFormAnswer + ".DISABLED";
        #endregion
        #endregion

        #region Pre-filled confirmed quantity for booking sheets (GB_PREFILL_BOOKINGSHEETS_CONFIRMED_QTY)
        /// <summary>
        /// Two options; the names say Allowed and NotAllowed, while the values end in ".YES" and
        /// ".NO".
        /// </summary>
        internal const string PrefillBookingSheetsConfirmedQty = "GB_PREFILL_BOOKINGSHEETS_CONFIRMED_QTY";

        internal const string PrefillBookingSheetsConfirmedQtyAllowed = PrefillBookingSheetsConfirmedQty + ".YES";
        internal const string PrefillBookingSheetsConfirmedQtyNotAllowed = PrefillBookingSheetsConfirmedQty + ".NO";
        #endregion

        #region Deploy Management (GB_DEPLOYMENTMANAGEMENT)
        /// <summary>
        /// Two options; the names say Enabled and Disabled, while the values end in ".YES" and
        /// ".NO".
        /// </summary>
        internal const string DeployManagement = "GB_DEPLOYMENTMANAGEMENT";

        internal const string DeployManagementEnabled = DeployManagement + ".YES";
        internal const string DeployManagementDisabled = DeployManagement + ".NO";
        #endregion

        #region Lockscreen protection (SR_LOCKSCREEN_PROTECTION)
        /// <summary>
        /// Two options, REQUIRED and NOTREQUIRED; although one suffix ends with the other, neither
        /// full value is a leading part of the other.
        /// </summary>
        internal const string LockscreenProtection = "SR_LOCKSCREEN_PROTECTION";

        internal const string LockscreenProtectionRequired = LockscreenProtection + ".REQUIRED";
        internal const string LockscreenProtectionNotRequired = LockscreenProtection + ".NOTREQUIRED";
        #endregion

        #region Allow editing of customers details (SR_ALLOW_EDIT_CUSTOMER)
        /// <summary>
        /// Four options, with no blank line between the base and its options: PROSPECT_ONLY,
        /// LIVE_ONLY, ALL and NONE.
        /// </summary>
        internal const string AllowEditCustomer = "SR_ALLOW_EDIT_CUSTOMER";
        internal const string AllowEditCustomerProspectOnly = AllowEditCustomer + ".PROSPECT_ONLY";
        internal const string AllowEditCustomerLiveOnly = AllowEditCustomer + ".LIVE_ONLY";
        internal const string AllowEditCustomerAll = AllowEditCustomer + ".ALL";
        internal const string AllowEditCustomerNone = AllowEditCustomer + ".NONE";
        #endregion

        #region Edit existing route plan templates (SR_EDIT_ROUTE_TEMPLATES)
        /// <summary>
        /// Two options, ALL and USER_IS_CREATOR; the second name says OnlyCreator.
        /// </summary>
        internal const string EditRouteTemplatesId = "SR_EDIT_ROUTE_TEMPLATES";
        internal const string EditRouteTemplatesAllId = EditRouteTemplatesId + ".ALL";
        internal const string EditRouteTemplatesOnlyCreatorId = EditRouteTemplatesId + ".USER_IS_CREATOR";
        #endregion

        #region Driver Log check (SR_DRIVER_LOG_CHECK)
        /// <summary>
        /// Two options, ERROR and WARNING.
        /// </summary>
        internal const string DriverLogCheckId = "SR_DRIVER_LOG_CHECK";

        internal const string DriverLogCheckErrorId = DriverLogCheckId + ".ERROR";
        internal const string DriverLogCheckWarningId = DriverLogCheckId + ".WARNING";
        #endregion

        #region Upload data before full synchronization (SYNCH_UPLOAD_DATA_BEFORE_FULL_SYNC)
        /// <summary>
        /// Two options, DISABLED and FORCED.
        /// </summary>
        internal const string UploadDataBeforeFullSyncId = "SYNCH_UPLOAD_DATA_BEFORE_FULL_SYNC";

        internal const string UploadDataBeforeFullSyncDisabledId = UploadDataBeforeFullSyncId + ".DISABLED";
        internal const string UploadDataBeforeFullSyncForcedId = UploadDataBeforeFullSyncId + ".FORCED";
        #endregion

        #region Unpaid receivables due today prevent end of trip (SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT)
        /// <summary>
        /// Three options: ERROR, WARNING and DISABLED.
        /// </summary>
        internal const string ReceivablesDueTodayMustPaidOnVisit = "SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT";

        internal const string ReceivablesDueTodayMustPaidOnVisitError = ReceivablesDueTodayMustPaidOnVisit + ".ERROR";
        internal const string ReceivablesDueTodayMustPaidOnVisitWarning = ReceivablesDueTodayMustPaidOnVisit + ".WARNING";
        internal const string ReceivablesDueTodayMustPaidOnVisitDisabled = ReceivablesDueTodayMustPaidOnVisit + ".DISABLED";
        #endregion

        #region Amount of days before expiring of activity steps (SR_ACTIVITY_STEPS_VALIDITY_REMINDER)
        /// <summary>
        /// Seven options follow. Six have suffixes ending in DAYSBEFORE, such as
        /// "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.7DAYSBEFORE", and ALWAYS sits apart after a blank
        /// line.
        /// </summary>
        internal const string ActivityStepValidityReminderId = "SR_ACTIVITY_STEPS_VALIDITY_REMINDER";

        internal const string ActivityStepValidityReminderDisabled = ActivityStepValidityReminderId + ".DISABLED";
        internal const string ActivityStepValidityReminder7DaysBefore = ActivityStepValidityReminderId + ".7DAYSBEFORE";
        internal const string ActivityStepValidityReminder14DaysBefore = ActivityStepValidityReminderId + ".14DAYSBEFORE";
        internal const string ActivityStepValidityReminder21DaysBefore = ActivityStepValidityReminderId + ".21DAYSBEFORE";
        internal const string ActivityStepValidityReminder28DaysBefore = ActivityStepValidityReminderId + ".28DAYSBEFORE";
        internal const string ActivityStepValidityReminder31DaysBefore = ActivityStepValidityReminderId + ".31DAYSBEFORE";

        internal const string ActivityStepValidityReminderAlways = ActivityStepValidityReminderId + ".ALWAYS";
        #endregion

        #region Allow printing and sharing of not finalized documents (SR_PRINTING_AND_SHARING_OF_NOT_FINALIZED_DOCS)
        /// <summary>
        /// Two options, DISABLED and ENABLED, with no blank line after the base.
        /// </summary>
        internal const string PrintingAndSharingDraftDocuments = "SR_PRINTING_AND_SHARING_OF_NOT_FINALIZED_DOCS";
        internal const string PrintingAndSharingDraftDocumentsDisabled = PrintingAndSharingDraftDocuments + ".DISABLED";
        internal const string PrintingAndSharingDraftDocumentsEnabled = PrintingAndSharingDraftDocuments + ".ENABLED";
        #endregion

        #region User selected order screen mode (GB_ORDER_SCREEN_MODE)

        internal const string OrderScreenMode = "GB_ORDER_SCREEN_MODE";

        /// <summary>
        /// The spacing around the plus sign does not affect the value, which is
        /// "GB_ORDER_SCREEN_MODE.CLASSIC".
        /// </summary>
        internal const string OrderScreenModeClassic = OrderScreenMode  +".CLASSIC";
        internal const string OrderScreenModeQuickEntry = OrderScreenMode + ".QUICK_ENTRY";
        #endregion

        #region Quick order entry inventory capture (SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE)

        /// <summary>
        /// Three options. ".INVENTORY_WITH_PAR_LEVELS" and ".INVENTORY_WITH_NO_PAR_LEVELS" share
        /// text only up to "INVENTORY_WITH_", so neither is a leading part of the other.
        /// </summary>
        internal const string QuickOrderEntryInventoryCapture = "SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE";

        internal const string QuickOrderEntryInventoryCaptureNoInventoryCapture = QuickOrderEntryInventoryCapture + ".NO_INVENTORY_CAPTURE";
        internal const string QuickOrderEntryInventoryCaptureInventoryWithParLevels = QuickOrderEntryInventoryCapture + ".INVENTORY_WITH_PAR_LEVELS";
        internal const string QuickOrderEntryInventoryCaptureInventoryWithNoParLevels = QuickOrderEntryInventoryCapture + ".INVENTORY_WITH_NO_PAR_LEVELS";
        #endregion

        #region Quick order entry manual discounts (SR_QUICK_ORDER_ENTRY_MANUAL_DISCOUNTS)

        /// <summary>
        /// Two options. "CAPTURE_IN_SCREEN" is the ending of "NO_DISCOUNT_CAPTURE_IN_SCREEN", so an
        /// ends-with test on the capture option would also accept the no-capture option.
        /// </summary>
        internal const string QuickOrderEntryManualDiscountsCapture = "SR_QUICK_ORDER_ENTRY_MANUAL_DISCOUNTS";

        internal const string QuickOrderEntryManualDiscountsCaptureNoDiscountCapture = QuickOrderEntryManualDiscountsCapture + ".NO_DISCOUNT_CAPTURE_IN_SCREEN";
        internal const string QuickOrderEntryManualDiscountsCaptureDiscountCapture = QuickOrderEntryManualDiscountsCapture + ".CAPTURE_IN_SCREEN";
        #endregion

        #region Allows user to scan for a customerProductCode (GB_ORDER_SCAN_CUSTPRODCODES)
        /// <summary>
        /// Two options, ENABLED and DISABLED.
        /// </summary>
        internal const string OrderScanCusProdCodesId = "GB_ORDER_SCAN_CUSTPRODCODES";

        internal const string OrderScanCusProdCodesEnabledId = OrderScanCusProdCodesId + ".ENABLED";
        internal const string OrderScanCusProdCodesDisabledId = OrderScanCusProdCodesId + ".DISABLED";
        #endregion

        #region Allow payment creation outside of activity (SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY)

        /// <summary>
        /// Two options; the member names say PayAndCancelOutsideVisit, while the value is
        /// "SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY" plus ".ENABLED" or ".DISABLED".
        /// </summary>
        internal const string PaymentPayAndCancelOutsideVisitId = "SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY";

        internal const string PaymentPayAndCancelOutsideVisitEnabledId = PaymentPayAndCancelOutsideVisitId + ".ENABLED";
        internal const string PaymentPayAndCancelOutsideVisitDisabledId = PaymentPayAndCancelOutsideVisitId + ".DISABLED";
        #endregion

        #region Mode for background synchronization of customers which modified (SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE)

        internal const string CustomerModificationBackgroundSynchronizationModeId = "SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE";

        /// <summary>
        /// These two option values are written out in full instead of being built from the base
        /// above; they match the base plus a dot today, but editing the base would not change them.
        /// </summary>
        internal const string CustomerModificationBackgroundSynchronizationModeForceBackgroundId = "SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE.FORCE_BACKGROUND_SYNCHRONIZATION";
        internal const string CustomerModificationBackgroundSynchronizationModeFollowBackgroundId = "SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE.FOLLOW_AUTOMATIC_BACKGROUND_SYNCHRONIZATION";
        #endregion

        #region Show info about not downloaded sales folder (GB_SHOW_INFO_ABOUT_NOT_DOWNLOADED_SALESFOLDER)
        /// <summary>
        /// Two options, YES and NO.
        /// </summary>
        internal const string ShowInfoAboutNotDownloadedSalesfolderId = "GB_SHOW_INFO_ABOUT_NOT_DOWNLOADED_SALESFOLDER";

        internal const string ShowInfoAboutNotDownloadedSalesfolderOptionYesId = ShowInfoAboutNotDownloadedSalesfolderId + ".YES";
        internal const string ShowInfoAboutNotDownloadedSalesfolderOptionNoId = ShowInfoAboutNotDownloadedSalesfolderId + ".NO";
        #endregion

        #region Download sales folder during synchronization with blobs (SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH)
        /// <summary>
        /// Three options: NO, WIFI_ONLY and WIFI_AND_DATA.
        /// </summary>
        internal const string DownloadSalesFolderDuringSynchronization = "SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH";

        internal const string DownloadSalesFolderDuringSynchronizationNo = DownloadSalesFolderDuringSynchronization + ".NO";
        internal const string DownloadSalesFolderDuringSynchronizationWifiOnly = DownloadSalesFolderDuringSynchronization + ".WIFI_ONLY";
        internal const string DownloadSalesFolderDuringSynchronizationWifiAndData = DownloadSalesFolderDuringSynchronization + ".WIFI_AND_DATA";
        #endregion

        #region Import orders from Excel (SR_IMPORT_ORDERS_FROM_EXCEL)
        /// <summary>
        /// Two options, ALLOWED and NOT_ALLOWED.
        /// </summary>
        internal const string OrderImportFromExcel = "SR_IMPORT_ORDERS_FROM_EXCEL";

        internal const string OrderImportFromExcelAllowed = OrderImportFromExcel + ".ALLOWED";
        internal const string OrderImportFromExcelNotAllowed = OrderImportFromExcel + ".NOT_ALLOWED";
        #endregion

        #region ont end monitoring results frontend screen (GB_MONITORING_RESULTS_ON_FRONTEND)
        /// <summary>
        /// Two options, MONITORING_SCREEN and REALOGRAM_SCREEN; the member names shorten them to
        /// MonitoringDetail and Realograms.
        /// </summary>
        internal const string MonitoringResultDefaultScreen = "GB_MONITORING_RESULTS_ON_FRONTEND";

        internal const string MonitoringResultDefaultScreenMonitoringDetail = MonitoringResultDefaultScreen + ".MONITORING_SCREEN";
        internal const string MonitoringResultDefaultScreenRealograms = MonitoringResultDefaultScreen + ".REALOGRAM_SCREEN";
        #endregion
        #region Allow photo upload from monitoring answer (SR_UPLOAD_PHOTO_AS_MONITORING_ANSWER)
        /// <summary>
        /// Two options, ENABLED and DISABLED.
        /// </summary>
        internal const string MonitoringMultimediaUploading = "SR_UPLOAD_PHOTO_AS_MONITORING_ANSWER";

        internal const string MonitoringMultimediaUploadingEnabled = MonitoringMultimediaUploading + ".ENABLED";
        internal const string MonitoringMultimediaUploadingDisabled = MonitoringMultimediaUploading + ".DISABLED";
        #endregion
        #region Said on last questionnaire answer by default (GB_LAST_ANSWER)
        /// <summary>
        /// Two options, FOLLOW_USER and FOLLOW_CUSTOMER.
        /// </summary>
        internal const string LastAnswerFollow = "GB_LAST_ANSWER";

        internal const string LastAnswerFollowUser = LastAnswerFollow + ".FOLLOW_USER";
        internal const string LastAnswerFollowCustomer = LastAnswerFollow + ".FOLLOW_CUSTOMER";

        #endregion

        #region Edit start time of confirmed activities (SR_EDIT_START_TIME_OF_CONFIRMED_ACTIVITIES)
        /// <summary>
        /// Two options, ALLOW and DENY.
        /// </summary>
        internal const string EditConfirmedActivityStartTime = "SR_EDIT_START_TIME_OF_CONFIRMED_ACTIVITIES";

        internal const string EditConfirmedActivityStartTimeAllow = EditConfirmedActivityStartTime + ".ALLOW";
        internal const string EditConfirmedActivityStartTimeDeny = EditConfirmedActivityStartTime + ".DENY";
        #endregion

        #region Enter Deposit (SR_ENTER_DEPOSIT)
        /// <summary>
        /// Four options follow: DISABLED, ENABLED, DURING_TRIP and END_OF_TRIP.
        /// </summary>
        internal const string EnterDeposit = "SR_ENTER_DEPOSIT";

        internal const string EnterDepositDisabled = EnterDeposit + ".DISABLED";
        internal const string EnterDepositEnabled = EnterDeposit + ".ENABLED";
        internal const string EnterDepositDuringTrip = EnterDeposit + ".DURING_TRIP";
        internal const string EnterDepositEndOfTrip = EnterDeposit + ".END_OF_TRIP";
        #endregion

        #region Allow Activities to be Paused (GB_PAUSEACTIVITY)

        /// <summary>
        /// Each option below has its own nested region, as under ShowTimeTrackingId; the values are
        /// "GB_PAUSEACTIVITY.YES" and "GB_PAUSEACTIVITY.NO".
        /// </summary>
        internal const string PauseActivity = "GB_PAUSEACTIVITY";

        #region Option Yes
        internal const string PauseActivityOptionYesId = PauseActivity + ".YES";
        #endregion

        #region Option No
        internal const string PauseActivityOptionNoId = PauseActivity + ".NO";
        #endregion
        #endregion

        #region Allow Photo import (SR_MONITORING_ALLOW_IMPORT_PHOTO)

        /// <summary>
        /// Two options, DISABLED and ENABLED.
        /// </summary>
        internal const string MonitoringAllowImportPhoto = "SR_MONITORING_ALLOW_IMPORT_PHOTO";

        internal const string MonitoringAllowImportPhotoDisabled = MonitoringAllowImportPhoto + ".DISABLED";
        internal const string MonitoringAllowImportPhotoEnabled = MonitoringAllowImportPhoto + ".ENABLED";
        #endregion
    }

}
