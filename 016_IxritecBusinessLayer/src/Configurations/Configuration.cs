/*
 * Turns option strings stored in the database's option tables into typed values: bools, enums, day
 * and hour counts, and rounding modes. Every setting property calls GetCurrentlySetSettingOption.
 * It checks a static cache first and only on a miss runs SettingOptionStatement through
 * GetCurrentlySetSettingOptionFromDatabase, then stores the result, even a null. Properties that
 * pass the instance's user are cached per user and resolved through that user's security role,
 * while those passing null share one global cache. OrderScreenMode, OneCodebaseConfigurationXml
 * and AssortmentMode keep lazily computed values instead. ClearConfigurations resets all of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.Users;
using OneCodebaseModulesConfiguration = Ixritec.BusinessLayer.Infrastructure.OneCodebaseModulesConfiguration;
using XmlConfigurationRepository = Ixritec.BusinessLayer.Infrastructure.XmlConfigurationRepository;

namespace Ixritec.BusinessLayer.Configurations
{
   /// <summary>
   /// Each instance is bound to one user through the internal constructor, but the caches and lazy
   /// fields are static and so shared by every instance. Two instances for the same user therefore
   /// read the same cached option strings.
   /// </summary>
   public class Configuration
   {  
      private const string SettingOptionStatement = @"
         select coalesce(
            (select HamOptionItemDef.HOID_IntID 
               from HamOptionItemDef
                  join HamOptionDef 
                    on HamOptionDef.HOD_ID = HamOptionItemDef.HOD_ID
                   and HamOptionDef.HOD_Global = 1       
                   and HamOptionDef.HOD_IntID =  @settingId
                  join HamOptGlbConfig 
                    on HamOptGlbConfig.HOD_ID = HamOptionItemDef.HOD_ID 
                   and HamOptGlbConfig.HOID_ID = HamOptionItemDef.HOID_ID), 
            (select HamOptionItemDef.HOID_IntID 
               from HamOptionItemDef
                  join HamOptionDef 
                    on HamOptionDef.HOD_ID = HamOptionItemDef.HOD_ID
                   and HamOptionDef.HOD_Global = 0       
                   and HamOptionDef.HOD_IntID =  @settingId
                  join SecurityRole
                    on SecurityRole.SR_ID = @roleManagementId
                  join HamOptConfigItem 
                    on HamOptConfigItem.HOD_ID = HamOptionItemDef.HOD_ID 
                   and HamOptConfigItem.HOID_ID = HamOptionItemDef.HOID_ID      
                   and HamOptConfigItem.HOC_ID = SecurityRole.HOC_ID),    
            (select HamOptionItemDef.HOID_IntID 
               from HamOptionItemDef
                  join HamOptionDef 
                    on HamOptionDef.HOD_ID = HamOptionItemDef.HOD_ID       
                   and HamOptionDef.HOD_IntID = @settingId
              where HamOptionItemDef.HOID_Default = 1)
         )";

      internal const string OneCodeBaseOrdersCfgName = "OneCodeBase_Orders";
      internal const string OneCodebaseCfgName = "OneCodebaseFE";
      /// <summary>
      /// AssortmentMode uses this value twice: as the configuration name to load and as the element
      /// name it searches for under Configuration.
      /// </summary>
      internal const string AssortmentSettingsCfgName = "AssortmentSettings";

      /// <summary>
      /// Outer key is the User object passed in; the inner map goes from setting id to the option
      /// string returned by the database, null included. Entries are never updated, only dropped
      /// all at once by ClearConfigurations, so a role change for a cached user is seen only after
      /// that reset.
      /// </summary>
      private static readonly Dictionary<User, Dictionary<string, string>> _cache = new Dictionary<User, Dictionary<string, string>>();
      /// <summary>
      /// Holds settings read without a user, keyed by setting id alone; static properties and
      /// instance properties that pass null share it.
      /// </summary>
      private static readonly Dictionary<string, string> _cacheNotUser = new Dictionary<string, string>(); 

      /// <summary>
      /// Backing values for the lazily computed static properties; null means not computed yet, and
      /// ClearConfigurations sets all three back to null.
      /// </summary>
      private static OrderScreenMode? _orderScreenMode;
      private static string _oneCodebaseConfigurationXml;
      private static AssortmentMode? _assortmentMode;

      /// <summary>
      /// Role source for every property that passes _user; properties passing null never look at
      /// it.
      /// </summary>
      private readonly User _user;

      internal Configuration(User user)
      {
         _user = user;
      }

      /// <summary>
      /// The option is read through the global cache. Null (no option found) or ENABLED gives true,
      /// DISABLED gives false, and any other string keeps the initial false.
      /// </summary>
      public bool GpsTracking
      {
         get
         {
            bool gpsTracking = false;
            // Passing null sends the query with a null role id, so only a global configured item
            // or the default item can come back, never a role-specific one.
            string setting = GetCurrentlySetSettingOption("GB_GPSTRACKING", null);
            if (setting == null || setting.Equals("GB_GPSTRACKING.ENABLED"))
            {
               gpsTracking = true;
            }
            else if (setting.Equals("GB_GPSTRACKING.DISABLED"))
            {
               gpsTracking = false;
            }
            return gpsTracking;
         }
      }

      /// <summary>
      /// Starts as true, so null, YES and any unrecognized option give true; only NO gives false.
      /// </summary>
      public bool ShowTimeTracking
      {
         get
         {
            bool showTimeTracking = true;
            string setting = GetCurrentlySetSettingOption("GB_SHOWACTTIME", null);
            if (setting == null || setting.Equals("GB_SHOWACTTIME.YES"))
            {
               showTimeTracking = true;
            }
            else if (setting.Equals("GB_SHOWACTTIME.NO"))
            {
               showTimeTracking = false;
            }
            return showTimeTracking;
         }
      }

      /// <summary>
      /// Null or NO give false; YES and any unrecognized option keep the initial true.
      /// </summary>
      public bool ShowInfoAboutNotDownloadedSalesfolder
      {
         get
         {
            var arePhotosHidden = true;
            string setting = GetCurrentlySetSettingOption("GB_SHOW_INFO_ABOUT_NOT_DOWNLOADED_SALESFOLDER", null);
            if (setting == null || setting.Equals("GB_SHOW_INFO_ABOUT_NOT_DOWNLOADED_SALESFOLDER.NO"))
            {
               arePhotosHidden = false;
            }
            else if (setting.Equals("GB_SHOW_INFO_ABOUT_NOT_DOWNLOADED_SALESFOLDER.YES"))
            {
               arePhotosHidden = true;
            }
            return arePhotosHidden;
         }
      }

      /// <summary>
      /// The option's suffix is the day count: GB_DEFMSGDURATION.45 yields 45, and a null or blank
      /// value yields 30. See ParseIntegerValue for what a malformed value does.
      /// </summary>
      public int DefaultMessageDurationInDays
      {
         get
         {
            string settingOption = GetCurrentlySetSettingOption("GB_DEFMSGDURATION", null);
            return ParseIntegerValue(settingOption, 30);
         }
      }

      /// <summary>
      /// The suffix is an hour count made into a TimeSpan with zero minutes: GB_WORKST.7 gives
      /// 07:00:00 and null gives 08:00:00. An hour above 23 produces a span longer than a day
      /// rather than an error.
      /// </summary>
      public TimeSpan WorkStart
      {
         get
         {
            string settingOption = GetCurrentlySetSettingOption("GB_WORKST", null);
            return new TimeSpan(ParseIntegerValue(settingOption, 8), 0, 0);
         }
      }

      /// <summary>
      /// Parsed the same way as WorkStart; the default of 17 gives 17:00:00.
      /// </summary>
      public TimeSpan WorkEnd
      {
         get
         {
            string settingOption = GetCurrentlySetSettingOption("GB_WORKEND", null);
            return new TimeSpan(ParseIntegerValue(settingOption, 17), 0, 0);
         }
      }

      /// <summary>
      /// Null or ENABLED give true, DISABLED gives false, and an unrecognized option keeps the
      /// initial false.
      /// </summary>
      public bool AdjustPosMaterialAfterAudit
      {
         get
         {
            bool adjustPosMaterialAfterAudit = false;
            string type = GetCurrentlySetSettingOption("GB_ADJUSTASSETSAFTERAUDIT", null);
            if (type == null || type.Equals("GB_ADJUSTASSETSAFTERAUDIT.ENABLED"))
            {
               adjustPosMaterialAfterAudit = true;
            }
            else if (type.Equals("GB_ADJUSTASSETSAFTERAUDIT.DISABLED"))
            {
               adjustPosMaterialAfterAudit = false;
            }
            return adjustPosMaterialAfterAudit;
         }
      }

      /// <summary>
      /// Null, NO and unrecognized options all give No; only AUTO and MANUAL select the other two
      /// modes.
      /// </summary>
      public ActivityTimeSplit ActivityTimeSplit
      {
         get
         {
            ActivityTimeSplit activityTimeSplit = ActivityTimeSplit.No;
            string type = GetCurrentlySetSettingOption("GB_ACTTIMESPLIT", null);
            if (type == null || type.Equals("GB_ACTTIMESPLIT.NO"))
            {
               activityTimeSplit = ActivityTimeSplit.No;
            }
            else if (type.Equals("GB_ACTTIMESPLIT.AUTO"))
            {
               activityTimeSplit = ActivityTimeSplit.Auto;
            }
            else if (type.Equals("GB_ACTTIMESPLIT.MANUAL"))
            {
               activityTimeSplit = ActivityTimeSplit.Manual;
            }
            return activityTimeSplit;
         }
      }

      /// <summary>
      /// Passing _user makes this a per-user read resolved through the user's security role. It is
      /// parsed like DefaultMessageDurationInDays with a default of 20.
      /// </summary>
      public int SyncMonitoringDays
      {
         get
         {
            string settingOption = GetCurrentlySetSettingOption("SYNCH_MON_DAYS", _user);
            return ParseIntegerValue(settingOption, 20);
         }
      }

      /// <summary>
      /// When the user has no car, returns NoCars without reading the setting at all, so the option
      /// never matters for such users. Otherwise null, FREE and unrecognized options give Free and
      /// only MANDATORY gives Mandatory.
      /// </summary>
      public DriversLogManagementType DriversLogManagementType
      {
         get
         {
            var driversLogManagementType = DriversLogManagementType.NoCars;
            if (_user.Cars.IsAnyCar())
            {
               driversLogManagementType = DriversLogManagementType.Free;
               var type = GetCurrentlySetSettingOption("SR_DRIVER_LOG_MODE", _user);
               if (type == null || type.Equals("SR_DRIVER_LOG_MODE.FREE"))
               {
                  driversLogManagementType = DriversLogManagementType.Free;
               }
               else if (type.Equals("SR_DRIVER_LOG_MODE.MANDATORY"))
               {
                  driversLogManagementType = DriversLogManagementType.Mandatory;
               }
            }
            return driversLogManagementType;
         }
      }

      /// <summary>
      /// Null or an unrecognized option leaves Category. The twelve PRODUCT_CODELIST_n options map
      /// one to one onto Codelist1 to Codelist12, for example PRODUCT_CODELIST_7 gives Codelist7.
      /// </summary>
      public MonitoringDefaultHierarchyType DefaultMonitoringHierarchyType
      {
         get
         {
            MonitoringDefaultHierarchyType defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Category;
            var typeName = GetCurrentlySetSettingOption("GB_SHAREOFSHELFHIERARCHY", null);
            if (typeName != null)
            {
               switch (typeName)
               {
                  case "GB_SHAREOFSHELFHIERARCHY.BRAND_HIERARCHY":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Brand;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.CATEGORY_HIERARCHY":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Category;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_1":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist1;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_2":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist2;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_3":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist3;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_4":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist4;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_5":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist5;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_6":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist6;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_7":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist7;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_8":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist8;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_9":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist9;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_10":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist10;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_11":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist11;
                     break;
                  case "GB_SHAREOFSHELFHIERARCHY.PRODUCT_CODELIST_12":
                     defaultMonitoringHierarchyType = MonitoringDefaultHierarchyType.Codelist12;
                     break;
               }
            }
            return defaultMonitoringHierarchyType;
         }
      }

      /// <summary>
      /// Only MONDAY, SATURDAY and SUNDAY are recognized; null and any other option give Monday.
      /// </summary>
      public DayOfWeek FirstWeekDay
      {
         get
         {
            var firstWeekDayOfWeek = DayOfWeek.Monday;
            string typeName = GetCurrentlySetSettingOption("GB_FIRSTWEEKDAY", null);
            if (typeName != null && typeName.Equals("GB_FIRSTWEEKDAY.MONDAY"))
            {
               firstWeekDayOfWeek = DayOfWeek.Monday;
            }
            else if (typeName != null && typeName.Equals("GB_FIRSTWEEKDAY.SATURDAY"))
            {
               firstWeekDayOfWeek = DayOfWeek.Saturday;
            }
            else if (typeName != null && typeName.Equals("GB_FIRSTWEEKDAY.SUNDAY"))
            {
               firstWeekDayOfWeek = DayOfWeek.Sunday;
            }
            return firstWeekDayOfWeek;
         }
      }

      /// <summary>
      /// A new list is built on every call, so a caller can change the returned list without
      /// affecting later reads. Null and unrecognized options give Saturday and Sunday, FRIDAY and
      /// SUNDAY give a single day, and FRIDAYSATURDAY gives two days.
      /// </summary>
      public List<DayOfWeek> WeekendDays
      {
         get
         {
            var weekendDays = new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday };
            string typeName = GetCurrentlySetSettingOption("GB_WEEKENDDAYS", null);
            if (typeName != null && typeName.Equals("GB_WEEKENDDAYS.FRIDAY"))
            {
               weekendDays = new List<DayOfWeek> { DayOfWeek.Friday };
            }
            else if (typeName != null && typeName.Equals("GB_WEEKENDDAYS.FRIDAYSATURDAY"))
            {
               weekendDays = new List<DayOfWeek> { DayOfWeek.Friday, DayOfWeek.Saturday };
            }
            else if (typeName != null && typeName.Equals("GB_WEEKENDDAYS.SATURDAYSUNDAY"))
            {
               weekendDays = new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday };
            }
            else if (typeName != null && typeName.Equals("GB_WEEKENDDAYS.SUNDAY"))
            {
               weekendDays = new List<DayOfWeek> { DayOfWeek.Sunday };
            }
            return weekendDays;
         }
      }

      /// <summary>
      /// A null string matches no case of a switch, so a missing option falls to default and keeps
      /// SingleDay, as does any unrecognized option.
      /// </summary>
      public TripMode TripMode
      {
         get
         {
            var tripModeType = TripMode.SingleDay;
            switch (GetCurrentlySetSettingOption("SR_TRIP_MODE", _user))
            {
               case "SR_TRIP_MODE.SINGLE_DAY_ONE_TRIP_A_DAY":
                  tripModeType = TripMode.SingleDayOneTripPerDay;
                  break;
               case "SR_TRIP_MODE.SINGLE_DAY":
                  tripModeType = TripMode.SingleDay;
                  break;
               case "SR_TRIP_MODE.MULTIDAY_START_DAY_TIME_CONSIDERED":
                  tripModeType = TripMode.MultidayStartDayTimeConsidered;
                  break;
               case "SR_TRIP_MODE.MULTIDAY_START_DAY_TIME_NOT_CONSIDERED":
                  tripModeType = TripMode.MultidayStartDayTimeNotConsidered;
                  break;
               case "SR_TRIP_MODE.OVERNIGHT_START_DAY_TIME_CONSIDERED":
                  tripModeType = TripMode.OvernightStartDayTimeConsidered;
                  break;
               case "SR_TRIP_MODE.OVERNIGHT_START_DAY_TIME_NOT_CONSIDERED":
                  tripModeType = TripMode.OvernightStartDayTimeNotConsidered;
                  break;
               case "SR_TRIP_MODE.OVERNIGHT_FULL_NEXT_DAY":
                  tripModeType = TripMode.MultidayStartDayTimeNotConsidered;
                  break;
               default:
                  break;
            }
            return tripModeType;
         }
      }

      /// <summary>
      /// On Windows the setting is never read and the result is always Disabled. On other platforms
      /// null and unrecognized options also give Disabled, and the three named modes map to their
      /// members.
      /// </summary>
      public BackgroundSynchronizationMode BackgroundSynchronizationMode
      {
         get
         {
            var synchronizationMode = BackgroundSynchronizationMode.Disabled;
            if (BusinessLayerStateInternal.Instance.PlatformType != PlatformType.Windows)
            {
               var type = GetCurrentlySetSettingOption("SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION", _user);
               if (type != null && type.Equals("SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION.DISABLED"))
               {
                  synchronizationMode = BackgroundSynchronizationMode.Disabled;
               }
               else if (type != null && type.Equals("SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION.ALL_BY_ANY"))
               {
                  synchronizationMode = BackgroundSynchronizationMode.AllByAny;
               }
               else if (type != null && type.Equals("SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION.ALL_BY_WIFI_ONLY"))
               {
                  synchronizationMode = BackgroundSynchronizationMode.AllByWifiOnly;
               }
               else if (type != null && type.Equals("SYNCH_AUTOMATIC_BACKGROUND_SYNCHRONIZATION.DATA_BY_ANY_BLOBS_BY_WIFI"))
               {
                  synchronizationMode = BackgroundSynchronizationMode.DataByAnyBlobsByWifi;
               }
            }
            return synchronizationMode;
         }
      }

      /// <summary>
      /// Null and unrecognized options give Normal; only UPLOAD_ONLY changes the result.
      /// </summary>
      public ActivityBackgroundSynchronizationMode ActivityBackgroundSynchronizationMode
      {
         get
         {
            var synchronizationMode = ActivityBackgroundSynchronizationMode.Normal;
            var type = GetCurrentlySetSettingOption("SYNCH_ACTIVITY_BACKGROUND_SYNCH_MODE", _user);
            if (type != null && type.Equals("SYNCH_ACTIVITY_BACKGROUND_SYNCH_MODE.NORMAL"))
            {
               synchronizationMode = ActivityBackgroundSynchronizationMode.Normal;
            }
            else if (type != null && type.Equals("SYNCH_ACTIVITY_BACKGROUND_SYNCH_MODE.UPLOAD_ONLY"))
            {
               synchronizationMode = ActivityBackgroundSynchronizationMode.UploadOnly;
            }
            return synchronizationMode;
         }
      }

      /// <summary>
      /// The numeric suffixes 1 to 6 map to the matching hours-from-last members, for example
      /// REMINDER.3 gives ThreeHoursFromLast. TODAY, FORCED and FORCED_SUCCESSFUL have their own
      /// members, and null or unrecognized options give Disabled.
      /// </summary>
      public RemindSyncBeforeStartTripOption RemindSyncBeforeStartTripOption
      {
         get
         {
            var synchronizationOption = RemindSyncBeforeStartTripOption.Disabled;
            var type = GetCurrentlySetSettingOption("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER", _user);
            if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.DISABLED"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.Disabled;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.TODAY"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.Today;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.1"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.OneHourFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.2"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.TwoHoursFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.3"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.ThreeHoursFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.4"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.FourHoursFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.5"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.FiveHoursFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.6"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.SixHoursFromLast;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.FORCED"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.Forced;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_START_SYNCHRONIZATION_REMINDER.FORCED_SUCCESSFUL"))
            {
               synchronizationOption = RemindSyncBeforeStartTripOption.ForcedSuccessful;
            }
            return synchronizationOption;
         }
      }

      public StartDuplicateActivitiesOption StartDuplicateActivities
      {
         get
         {
            
            // Null, DISABLED and unrecognized options give Disabled; WARN_BUT_ALLOW and
            // PROHIBIT_STARTING select the other two members.
            var startDuplicateActivitities = StartDuplicateActivitiesOption.Disabled;
            var startDuplicateActivities = GetCurrentlySetSettingOption("SR_START_DUPLICATE_ACTIVITIES", _user);

            if (startDuplicateActivities == null || startDuplicateActivities.Equals("SR_START_DUPLICATE_ACTIVITIES.DISABLED"))
            {
               startDuplicateActivitities = StartDuplicateActivitiesOption.Disabled;
            }
            else if (startDuplicateActivities.Equals("SR_START_DUPLICATE_ACTIVITIES.WARN_BUT_ALLOW"))
            {
               startDuplicateActivitities = StartDuplicateActivitiesOption.WarnButAllow;
            }
            else if (startDuplicateActivities.Equals("SR_START_DUPLICATE_ACTIVITIES.PROHIBIT_STARTING"))
            {
               startDuplicateActivitities = StartDuplicateActivitiesOption.ProhibitStarting;
            }
            
            return startDuplicateActivitities;
         }
      }

      /// <summary>
      /// Null and unrecognized options give Disabled; PROPOSED and FORCED map to their members.
      /// </summary>
      public TripEndForegroundSynchronizationOption TripEndForegroundSynchronizationOption
      {
         get
         {
            var synchronizationOption = TripEndForegroundSynchronizationOption.Disabled;
            var type = GetCurrentlySetSettingOption("SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION", _user);
            if (type != null && type.Equals("SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION.DISABLED"))
            {
               synchronizationOption = TripEndForegroundSynchronizationOption.Disabled;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION.PROPOSED"))
            {
               synchronizationOption = TripEndForegroundSynchronizationOption.Proposed;
            }
            else if (type != null && type.Equals("SYNCH_TRIP_END_FOREGROUND_SYNCHRONIZATION.FORCED"))
            {
               synchronizationOption = TripEndForegroundSynchronizationOption.Forced;
            }
            return synchronizationOption;
         }
      }

      /// <summary>
      /// Null and unrecognized options give Territory; CREATOR and CUSTOMER select the other two
      /// members.
      /// </summary>
      public DistributionOtherUsersOrdersAndCompensationsOption DistributionOtherUsersOrdersAndCompensationsOption
      {
         get
         {
            var distributionOtherUsersOrdersAndCompensationsOption = DistributionOtherUsersOrdersAndCompensationsOption.Territory;
            var type = GetCurrentlySetSettingOption("SYNCH_OTH_ORDR", _user);
            if (type != null && type.Equals("SYNCH_OTH_ORDR.TERRITORY"))
            {
               distributionOtherUsersOrdersAndCompensationsOption = DistributionOtherUsersOrdersAndCompensationsOption.Territory;
            }
            else if (type != null && type.Equals("SYNCH_OTH_ORDR.CREATOR"))
            {
               distributionOtherUsersOrdersAndCompensationsOption = DistributionOtherUsersOrdersAndCompensationsOption.Creator;
            }
            else if (type != null && type.Equals("SYNCH_OTH_ORDR.CUSTOMER"))
            {
               distributionOtherUsersOrdersAndCompensationsOption = DistributionOtherUsersOrdersAndCompensationsOption.Customer;
            }
            return distributionOtherUsersOrdersAndCompensationsOption;
         }
      }

      /// <summary>
      /// The two checks are not chained with else, but their option sets do not overlap, so at most
      /// one of them assigns. Only NORMAL or NORMALBLIND allow creation; null, DISABLED, BLIND and
      /// unrecognized options give false.
      /// </summary>
      public bool IsCreatePosAuditAllowed
      {
         get
         {
            bool createPosAuditAllowed = false;
            var type = GetCurrentlySetSettingOption("SR_TRADE_ASSET_AUDIT", _user);
            if (type != null && (type.Equals("SR_TRADE_ASSET_AUDIT.DISABLED") || type.Equals("SR_TRADE_ASSET_AUDIT.BLIND")))
            {
               createPosAuditAllowed = false;
            }
            if (type != null && (type.Equals("SR_TRADE_ASSET_AUDIT.NORMAL") || type.Equals("SR_TRADE_ASSET_AUDIT.NORMALBLIND")))
            {
               createPosAuditAllowed = true;
            }
            return createPosAuditAllowed;
         }
      }

      /// <summary>
      /// Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsCreatePartialPosAuditAllowed
      {
         get
         {
            bool createPartialPosAuditAllowed = false;
            var partialType = GetCurrentlySetSettingOption("SR_TRADE_ASSET_AUDIT_PARTIAL", _user);
            if (partialType == null || partialType.Equals("SR_TRADE_ASSET_AUDIT_PARTIAL.DISABLED"))
            {
               createPartialPosAuditAllowed = false;
            }
            else if (partialType.Equals("SR_TRADE_ASSET_AUDIT_PARTIAL.ENABLED"))
            {
               createPartialPosAuditAllowed = true;
            }
            return createPartialPosAuditAllowed;
         }
      }

      /// <summary>
      /// Null and DISABLED give Disabled and REQUEST gives MovementRequest. MOVEMENT and any
      /// unrecognized option keep the initial Movement.
      /// </summary>
      public PosMaterialMovementPermission IsCreatePosMaterialPickupMovementWithSerialNumberAllowed
      {
         get
         {
            var holder = PosMaterialMovementPermission.Movement;
            var type = GetCurrentlySetSettingOption("SR_TAKE_ASSETS_WITH_SERIAL_NUMBER", _user);
            if (type == null || type.Equals("SR_TAKE_ASSETS_WITH_SERIAL_NUMBER.DISABLED"))
            {
               holder = PosMaterialMovementPermission.Disabled;
            }
            else if (type.Equals("SR_TAKE_ASSETS_WITH_SERIAL_NUMBER.REQUEST"))
            {
               holder = PosMaterialMovementPermission.MovementRequest;
            }
            else if (type.Equals("SR_TAKE_ASSETS_WITH_SERIAL_NUMBER.MOVEMENT"))
            {
               holder = PosMaterialMovementPermission.Movement;
            }
            return holder;
         }
      }

      /// <summary>
      /// Same mapping as the with-serial-number pickup property, read from the
      /// SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER option: null gives Disabled and an unrecognized
      /// option gives Movement.
      /// </summary>
      public PosMaterialMovementPermission IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed
      {
         get
         {
            var holder = PosMaterialMovementPermission.Movement;
            var type = GetCurrentlySetSettingOption("SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER", _user);
            if (type == null || type.Equals("SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER.DISABLED"))
            {
               holder = PosMaterialMovementPermission.Disabled;
            }
            else if (type.Equals("SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER.REQUEST"))
            {
               holder = PosMaterialMovementPermission.MovementRequest;
            }
            else if (type.Equals("SR_TAKE_ASSETS_WITHOUT_SERIAL_NUMBER.MOVEMENT"))
            {
               holder = PosMaterialMovementPermission.Movement;
            }
            return holder;
         }
      }

      /// <summary>
      /// Same three-way mapping for giving assets with a serial number: null and DISABLED give
      /// Disabled, REQUEST gives MovementRequest, and everything else gives Movement.
      /// </summary>
      public PosMaterialMovementPermission IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed
      {
         get
         {
            var holder = PosMaterialMovementPermission.Movement;
            var type = GetCurrentlySetSettingOption("SR_GIVE_ASSETS_WITH_SERIAL_NUMBER", _user);
            if (type == null || type.Equals("SR_GIVE_ASSETS_WITH_SERIAL_NUMBER.DISABLED"))
            {
               holder = PosMaterialMovementPermission.Disabled;
            }
            else if (type.Equals("SR_GIVE_ASSETS_WITH_SERIAL_NUMBER.REQUEST"))
            {
               holder = PosMaterialMovementPermission.MovementRequest;
            }
            else if (type.Equals("SR_GIVE_ASSETS_WITH_SERIAL_NUMBER.MOVEMENT"))
            {
               holder = PosMaterialMovementPermission.Movement;
            }
            return holder;
         }
      }

      /// <summary>
      /// Same three-way mapping for giving assets without a serial number; an unrecognized option
      /// still yields Movement.
      /// </summary>
      public PosMaterialMovementPermission IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed
      {
         get
         {
            var holder = PosMaterialMovementPermission.Movement;
            var type = GetCurrentlySetSettingOption("SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER", _user);
            if (type == null || type.Equals("SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER.DISABLED"))
            {
               holder = PosMaterialMovementPermission.Disabled;
            }
            else if (type.Equals("SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER.REQUEST"))
            {
               holder = PosMaterialMovementPermission.MovementRequest;
            }
            else if (type.Equals("SR_GIVE_ASSETS_WITHOUT_SERIAL_NUMBER.MOVEMENT"))
            {
               holder = PosMaterialMovementPermission.Movement;
            }
            return holder;
         }
      }

      /// <summary>
      /// Read from the global cache. Null or ENABLED give true, DISABLED gives false, and an
      /// unrecognized option keeps the initial false.
      /// </summary>
      public bool AdjustBookingSheetRebates
      {
         get
         {
            bool adjustBookingSheetsAfterFinalOrder = false;
            string type = GetCurrentlySetSettingOption("GB_ADJUSTBOOKINGSHEETREBATES", null);
            if (type == null || type.Equals("GB_ADJUSTBOOKINGSHEETREBATES.ENABLED"))
            {
               adjustBookingSheetsAfterFinalOrder = true;
            }
            else if (type.Equals("GB_ADJUSTBOOKINGSHEETREBATES.DISABLED"))
            {
               adjustBookingSheetsAfterFinalOrder = false;
            }
            return adjustBookingSheetsAfterFinalOrder;
         }
      }

      /// <summary>
      /// Null and DISABLED give false; ENABLED and any unrecognized option keep the initial true.
      /// </summary>
      public bool IsInventoryAdjustmentInAllowed
      {
         get
         {
            var inventoryAdjustmentInAllowed = true;
            string type = GetCurrentlySetSettingOption("SR_INVENTORY_ADJUSTMENT_IN", _user);
            if (type == null || type.Equals("SR_INVENTORY_ADJUSTMENT_IN.DISABLED"))
            {
               inventoryAdjustmentInAllowed = false;
            }
            else if (type.Equals("SR_INVENTORY_ADJUSTMENT_IN.ENABLED"))
            {
               inventoryAdjustmentInAllowed = true;
            }
            return inventoryAdjustmentInAllowed;
         }
      }

      /// <summary>
      /// Null and DISABLED give false; ENABLED and any unrecognized option keep the initial true.
      /// </summary>
      public bool IsInventoryAdjustmentOutAllowed
      {
         get
         {
            var inventoryAdjustmentOutAllowed = true;
            string type = GetCurrentlySetSettingOption("SR_INVENTORY_ADJUSTMENT_OUT", _user);
            if (type == null || type.Equals("SR_INVENTORY_ADJUSTMENT_OUT.DISABLED"))
            {
               inventoryAdjustmentOutAllowed = false;
            }
            else if (type.Equals("SR_INVENTORY_ADJUSTMENT_OUT.ENABLED"))
            {
               inventoryAdjustmentOutAllowed = true;
            }
            return inventoryAdjustmentOutAllowed;
         }
      }

      /// <summary>
      /// Null and DISABLED give false; ENABLED and any unrecognized option keep the initial true.
      /// </summary>
      public bool IsCreateOrderOutsideVisitAllowed
      {
         get
         {
            bool createOrderOutsideVisitAllowed = true;
            string type = GetCurrentlySetSettingOption("SR_CREATE_ORDER_OUTSIDE_VISIT", _user);
            if (type == null || type.Equals("SR_CREATE_ORDER_OUTSIDE_VISIT.DISABLED"))
            {
               createOrderOutsideVisitAllowed = false;
            }
            else if (type.Equals("SR_CREATE_ORDER_OUTSIDE_VISIT.ENABLED"))
            {
               createOrderOutsideVisitAllowed = true;
            }
            return createOrderOutsideVisitAllowed;
         }
      }

      /// <summary>
      /// Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsUploadPhotoAsFormAnswerEnabled
      {
         get
         {
            bool uploadPhotoAsFormAnswerEnabled = false;
            string type = GetCurrentlySetSettingOption("SR_UPLOAD_PHOTO_AS_FORM_ANSWER", _user);
            if (type == null || type.Equals("SR_UPLOAD_PHOTO_AS_FORM_ANSWER.DISABLED"))
            {
               uploadPhotoAsFormAnswerEnabled = false;
            }
            else if (type.Equals("SR_UPLOAD_PHOTO_AS_FORM_ANSWER.ENABLED"))
            {
               uploadPhotoAsFormAnswerEnabled = true;
            }
            return uploadPhotoAsFormAnswerEnabled;
         }
      }

      /// <summary>
      /// Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsAssignTasksToOtherUsersAllowed
      {
         get
         {
            bool assignTasksToOtherUsersAllowed = false;
            string type = GetCurrentlySetSettingOption("SR_ASSIGN_TASKS_TO_OTHER_USERS", _user);
            if (type == null || type.Equals("SR_ASSIGN_TASKS_TO_OTHER_USERS.DISABLED"))
            {
               assignTasksToOtherUsersAllowed = false;
            }
            else if (type.Equals("SR_ASSIGN_TASKS_TO_OTHER_USERS.ENABLED"))
            {
               assignTasksToOtherUsersAllowed = true;
            }
            return assignTasksToOtherUsersAllowed;
         }
      }

      /// <summary>
      /// Read from the global cache. Null, STSPECIFIC and unrecognized options give
      /// SalesTeamDependent; only GLOBAL gives Global.
      /// </summary>
      public PaymentMode PaymentMode
      {
         get
         {
            PaymentMode paymentMode = PaymentMode.SalesTeamDependent;
            string type = GetCurrentlySetSettingOption("GB_OUTGOINGPAYMENTMODE", null);
            if (type != null && type.Equals("GB_OUTGOINGPAYMENTMODE.GLOBAL"))
            {
               paymentMode = PaymentMode.Global;
            }
            else if (type != null && type.Equals("GB_OUTGOINGPAYMENTMODE.STSPECIFIC"))
            {
               paymentMode = PaymentMode.SalesTeamDependent;
            }
            return paymentMode;
         }
      }

      /// <summary>
      /// Only YES gives true; null, NO and anything else give false.
      /// </summary>
      public bool IsDeployManagementEnabled
      {
         get
         {
            bool deployManagementEnabled = false;
            string type = GetCurrentlySetSettingOption("GB_DEPLOYMENTMANAGEMENT", null);
            if (type == null || type.Equals("GB_DEPLOYMENTMANAGEMENT.NO"))
            {
               deployManagementEnabled = false;
            }
            else if (type.Equals("GB_DEPLOYMENTMANAGEMENT.YES"))
            {
               deployManagementEnabled = true;
            }
            return deployManagementEnabled;
         }
      }

      /// <summary>
      /// Null, YES and unrecognized options give true; only NO gives false.
      /// </summary>
      public bool IsReceivableOverpaidAllowed
      {
         get
         {
            var isReceivableOverpaidAllowed = true;
            var type = GetCurrentlySetSettingOption("GB_ALLOW_RECEIVABLE_OVERPAYMENT", null);
            if (type != null && type.Equals("GB_ALLOW_RECEIVABLE_OVERPAYMENT.YES"))
            {
               isReceivableOverpaidAllowed = true;
            }
            else if (type != null && type.Equals("GB_ALLOW_RECEIVABLE_OVERPAYMENT.NO"))
            {
               isReceivableOverpaidAllowed = false;
            }
            return isReceivableOverpaidAllowed;
         }
      }

      /// <summary>
      /// Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsReceivablePayersPayEnabled
      {
         get
         {
            var isReceivablePayersPayEnabled = false;
            var type = GetCurrentlySetSettingOption("SR_PAY_PAYERS_RECEIVABLE", _user);
            if (type == null || type.Equals("SR_PAY_PAYERS_RECEIVABLE.DISABLED"))
            {
               isReceivablePayersPayEnabled = false;
            }
            else if (type.Equals("SR_PAY_PAYERS_RECEIVABLE.ENABLED"))
            {
               isReceivablePayersPayEnabled = true;
            }
            return isReceivablePayersPayEnabled;
         }
      }

      /// <summary>
      /// Only REQUIRED gives true; null, NOTREQUIRED and anything else give false.
      /// </summary>
      public bool IsLockscreenProtectionRequired
      {
         get
         {
            bool lockscreenProtectionRequired = false;
            var type = GetCurrentlySetSettingOption("SR_LOCKSCREEN_PROTECTION", _user);

            if (type == null || type.Equals("SR_LOCKSCREEN_PROTECTION.NOTREQUIRED"))
            {
               lockscreenProtectionRequired = false;
            }
            else if (type.Equals("SR_LOCKSCREEN_PROTECTION.REQUIRED"))
            {
               lockscreenProtectionRequired = true;
            }

            return lockscreenProtectionRequired;
         }
      }

      /// <summary>
      /// Only ALLOW gives true; null, DENY and anything else give false.
      /// </summary>
      public bool IsEditCustomerGPSAllowed
      {
         get
         {
            var isEditCustomerGPSAllowed = false;
            var type = GetCurrentlySetSettingOption("SR_EDITCUSTOMERGPS", _user);
            if (type == null || type.Equals("SR_EDITCUSTOMERGPS.DENY"))
            {
               isEditCustomerGPSAllowed = false;
            }
            else if (type.Equals("SR_EDITCUSTOMERGPS.ALLOW"))
            {
               isEditCustomerGPSAllowed = true;
            }
            return isEditCustomerGPSAllowed;
         }
      }

      /// <summary>
      /// Null, CAN_START and unrecognized options give CanStart; CAN_START_WITH_WARNING and
      /// CANNOT_START map to their members.
      /// </summary>
      public StartActivityOutOfPosition StartActivityOutOfPosition
      {
         get
         {
            var startActivityOutOfPosition = StartActivityOutOfPosition.CanStart;
            var type = GetCurrentlySetSettingOption("SR_START_ACTIVITY_OUT_OF_GPS_POSITION", _user);
            
            if (type == null || type.Equals("SR_START_ACTIVITY_OUT_OF_GPS_POSITION.CAN_START"))
            {
               startActivityOutOfPosition = StartActivityOutOfPosition.CanStart;
            }
            else if (type.Equals("SR_START_ACTIVITY_OUT_OF_GPS_POSITION.CAN_START_WITH_WARNING"))
            {
               startActivityOutOfPosition = StartActivityOutOfPosition.CanStartWithWarning;
            }
            else if (type.Equals("SR_START_ACTIVITY_OUT_OF_GPS_POSITION.CANNOT_START"))
            {
               startActivityOutOfPosition = StartActivityOutOfPosition.CannotStart;
            }
           
            return startActivityOutOfPosition;
         }
      }

      /// <summary>
      /// Null, CAN_FINISH and unrecognized options give CanEnd; the warning and cannot-finish
      /// options map to CanEndWithWarning and CannotEnd.
      /// </summary>
      public EndActivityOutOfPosition EndActivityOutOfPosition
      {
         get
         {
            var endActivityOutOfPosition = EndActivityOutOfPosition.CanEnd;
            var type = GetCurrentlySetSettingOption("SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION", _user);

            if (type == null || type.Equals("SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION.CAN_FINISH"))
            {
               endActivityOutOfPosition = EndActivityOutOfPosition.CanEnd;
            }
            else if (type.Equals("SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION.CAN_FINISH_WITH_WARNING"))
            {
               endActivityOutOfPosition = EndActivityOutOfPosition.CanEndWithWarning;
            }
            else if (type.Equals("SR_FINISH_ACTIVITY_OUT_OF_GPS_POSITION.CANNOT_FINISH"))
            {
               endActivityOutOfPosition = EndActivityOutOfPosition.CannotEnd;
            }

            return endActivityOutOfPosition;
         }
      }

      /// <summary>
      /// A null option matches no switch case, so null, ALLOW and unrecognized options give true;
      /// only PROHIBIT_STARTING gives false.
      /// </summary>
      public bool IsStartTripOnNonWorkingDayAllowed 
      {
         get
         {
            var isStartTripOnNonWorkingDayAllowed = true;
            var typeName = GetCurrentlySetSettingOption("SR_START_TRIP_ON_NON_WORKING_DAY", _user);
            switch (typeName)
            {
               case "SR_START_TRIP_ON_NON_WORKING_DAY.ALLOW":
                  isStartTripOnNonWorkingDayAllowed = true;
                  break;
               case "SR_START_TRIP_ON_NON_WORKING_DAY.PROHIBIT_STARTING":
                  isStartTripOnNonWorkingDayAllowed = false;
                  break;
            }
            return isStartTripOnNonWorkingDayAllowed;
         }
      }
      /// <summary>
      /// Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsCreditBlockNotificationEnabled
      {
         get
         {
            bool isCreditBlockNotificationEnabled = false;
            var type = GetCurrentlySetSettingOption("SR_CREDIT_BLOCK_NOTIFICATION", _user);
            if (type == null || type.Equals("SR_CREDIT_BLOCK_NOTIFICATION.DISABLED"))
            {
               isCreditBlockNotificationEnabled = false;
            }
            else if (type.Equals("SR_CREDIT_BLOCK_NOTIFICATION.ENABLED"))
            {
               isCreditBlockNotificationEnabled = true;
            }
            return isCreditBlockNotificationEnabled;
         }
      }

      /// <summary>
      /// Although the id carries the GB_ prefix of the global reads, it is read with _user. It is
      /// therefore cached per user and a role-specific option can apply. Only YES gives true.
      /// </summary>
      public bool IsPrefillBookingSheetsConfirmedQtyEnabled
      {
         get
         {
            bool prefillBookingSheetsConfirmedQty = false;
            string type = GetCurrentlySetSettingOption("GB_PREFILL_BOOKINGSHEETS_CONFIRMED_QTY", _user);
            if (type == null || type.Equals("GB_PREFILL_BOOKINGSHEETS_CONFIRMED_QTY.NO"))
            {
               prefillBookingSheetsConfirmedQty = false;
            }
            else if (type.Equals("GB_PREFILL_BOOKINGSHEETS_CONFIRMED_QTY.YES"))
            {
               prefillBookingSheetsConfirmedQty = true;
            }
            return prefillBookingSheetsConfirmedQty;
         }
      }

      /// <summary>
      /// Null, ALL and unrecognized options give All; PROSPECT_ONLY, LIVE_ONLY and NONE narrow the
      /// permission.
      /// </summary>
      public CustomerModificationPermission CustomerModificationPermission
      {
         get
         {
            var customerModificationPermission = CustomerModificationPermission.All;
            var typeName = GetCurrentlySetSettingOption("SR_ALLOW_EDIT_CUSTOMER", _user);
            if (typeName == null || typeName.Equals("SR_ALLOW_EDIT_CUSTOMER.ALL"))
            {
               customerModificationPermission = CustomerModificationPermission.All;
            }
            else if (typeName.Equals("SR_ALLOW_EDIT_CUSTOMER.PROSPECT_ONLY"))
            {
               customerModificationPermission = CustomerModificationPermission.ProspectOnly;
            }
            else if (typeName.Equals("SR_ALLOW_EDIT_CUSTOMER.LIVE_ONLY"))
            {
               customerModificationPermission = CustomerModificationPermission.LiveOnly;
            }
            else if (typeName.Equals("SR_ALLOW_EDIT_CUSTOMER.NONE"))
            {
               customerModificationPermission = CustomerModificationPermission.None;
            }
            return customerModificationPermission;
         }
      }

      /// <summary>
      /// Only USER_IS_CREATOR gives OnlyCreator; null, ALL and anything else give All.
      /// </summary>
      public EditRouteTemplatesMode EditRouteTemplatesMode
      {
         get
         {
            var editRouteTemplatesType = EditRouteTemplatesMode.All;
            var type = GetCurrentlySetSettingOption("SR_EDIT_ROUTE_TEMPLATES", _user);
            if (type == null || type.Equals("SR_EDIT_ROUTE_TEMPLATES.ALL"))
            {
               editRouteTemplatesType = EditRouteTemplatesMode.All;
            }
            else if (type.Equals("SR_EDIT_ROUTE_TEMPLATES.USER_IS_CREATOR"))
            {
               editRouteTemplatesType = EditRouteTemplatesMode.OnlyCreator;
            }
            return editRouteTemplatesType;
         }
      }

      /// <summary>
      /// Only FORCED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool IsUploadDataBeforeFullSyncForced
      {
         get
         {
            bool isUploadDataBeforeFullSyncForced = false;
            var type = GetCurrentlySetSettingOption("SYNCH_UPLOAD_DATA_BEFORE_FULL_SYNC", _user);
            if (type == null || type.Equals("SYNCH_UPLOAD_DATA_BEFORE_FULL_SYNC.DISABLED"))
            {
               isUploadDataBeforeFullSyncForced = false;
            }
            else if (type.Equals("SYNCH_UPLOAD_DATA_BEFORE_FULL_SYNC.FORCED"))
            {
               isUploadDataBeforeFullSyncForced = true;
            }
            return isUploadDataBeforeFullSyncForced;
         }
      }

      public ActivityStepValidityReminderType ActivityStepValidityReminder
      {
         get
         {
            var reminderOption = ActivityStepValidityReminderType.Disabled;
            var type = GetCurrentlySetSettingOption("SR_ACTIVITY_STEPS_VALIDITY_REMINDER", _user);
            // DISABLED is filtered out before the switch. Null, DISABLED and unmatched options
            // keep Disabled, while for example 28DAYSBEFORE gives TwentyEightDaysBefore and ALWAYS
            // gives Always.
            if (type != null && !type.Equals("SR_ACTIVITY_STEPS_VALIDITY_REMINDER.DISABLED"))
            {
               switch (type)
               {
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.7DAYSBEFORE":
                     reminderOption = ActivityStepValidityReminderType.SevenDaysBefore;
                     break;
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.14DAYSBEFORE":
                     reminderOption = ActivityStepValidityReminderType.FourteenDaysBefore;
                     break;
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.21DAYSBEFORE":
                     reminderOption = ActivityStepValidityReminderType.TwentyOneDaysBefore;
                     break;
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.28DAYSBEFORE":
                     reminderOption = ActivityStepValidityReminderType.TwentyEightDaysBefore;
                     break;
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.31DAYSBEFORE":
                     reminderOption = ActivityStepValidityReminderType.ThirtyOneDaysBefore;
                     break;
                  case "SR_ACTIVITY_STEPS_VALIDITY_REMINDER.ALWAYS":
                     reminderOption = ActivityStepValidityReminderType.Always;
                     break;
               }
            }
            return reminderOption;
         }
      }

      public static OrderScreenMode OrderScreenMode
      {
         get
         {
            // Computed once from the modules configuration, else from the global order screen
            // mode setting, and kept until ClearConfigurations runs.
            if (_orderScreenMode == null)
            {
               // An enabled orders module wins outright and the setting is not read. Otherwise
               // only a value equal to ConfigurationConst.OrderScreenModeQuickEntry gives
               // QuickEntry, and null or any other value gives Classic; the read goes through the
               // global cache.
               _orderScreenMode = OneCodebaseModulesConfiguration.Instance.IsOrdersModuleEnabled 
                  ? OrderScreenMode.OneCodeBase 
                  : GetCurrentlySetSettingOption(ConfigurationConst.OrderScreenMode, null) == ConfigurationConst.OrderScreenModeQuickEntry
                     ? OrderScreenMode.QuickEntry
                     : OrderScreenMode.Classic;
            }

            return _orderScreenMode.Value;
         }
      }

      /// <summary>
      /// Loaded on first access and kept until ClearConfigurations. The null check also marks the
      /// value as not loaded, so a null from the repository is not kept and the repository is asked
      /// again on the next access.
      /// </summary>
      public static string OneCodebaseConfigurationXml
      {
         get
         {
            if (_oneCodebaseConfigurationXml == null)
            {
               var settingRepository = new XmlConfigurationRepository();
               _oneCodebaseConfigurationXml = settingRepository.GetConfigurationXmlString(OneCodebaseCfgName);
            }
            return _oneCodebaseConfigurationXml;
         }
      }

      /// <summary>
      /// The computed mode is cached even when it falls back to Listings, so a missing or
      /// unreadable configuration is not read again until ClearConfigurations. This differs from
      /// OneCodebaseConfigurationXml.
      /// </summary>
      public static AssortmentMode AssortmentMode
      {
         get
         {
            if (_assortmentMode == null)
            {
               var mode = AssortmentMode.Listings;
               var repository = new XmlConfigurationRepository();
               var xml = repository.GetConfigurationXmlString(AssortmentSettingsCfgName);

               // xDocument is used only when the xml string exists and InitXmlDocument returns
               // true; otherwise the Listings default stands.
               if (xml != null && repository.InitXmlDocument(xml, out var xDocument))
               {
                  // Takes the first AssortmentSettings element found anywhere below a
                  // Configuration element. Its Value, the concatenated text content, must match a
                  // case name exactly, and any other text gives Listings.
                  var item = xDocument.Descendants("Configuration").Descendants(AssortmentSettingsCfgName).FirstOrDefault();

                  if (item != null)
                  {
                     switch (item.Value)
                     {
                        case "Listings":
                           mode = AssortmentMode.Listings;
                           break;
                        case "ProductHierarchy":
                           mode = AssortmentMode.ProductHierarchy;
                           break;
                        case "BrandHierarchy":
                           mode = AssortmentMode.BrandHierarchy;
                           break;
                        case "AssortmentProductHierarchy":
                           mode = AssortmentMode.AssortmentProductHierarchy;
                           break;
                        default:
                           mode = AssortmentMode.Listings;
                           break;
                     }
                  }
               }

               _assortmentMode = mode;
            }

            return _assortmentMode.Value;
         }
      }

      public QuickOrderEntryInventoryCaptureOption QuickOrderEntryInventoryCapture
      {
         get
         {
            QuickOrderEntryInventoryCaptureOption quickOrderEntryUseInventory;
            string type = GetCurrentlySetSettingOption("SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE", _user);
            // Null maps to InventoryWithNoParLevels like its explicit option, and the other two
            // known options map to their members.
            if (type == null || type.Equals("SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE.INVENTORY_WITH_NO_PAR_LEVELS"))
            {
               quickOrderEntryUseInventory = QuickOrderEntryInventoryCaptureOption.InventoryWithNoParLevels;
            }
            else if (type.Equals("SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE.INVENTORY_WITH_PAR_LEVELS"))
            {
               quickOrderEntryUseInventory = QuickOrderEntryInventoryCaptureOption.InventoryWithParLevels;
            }
            else if (type.Equals("SR_QUICK_ORDER_ENTRY_INVENTORY_CAPTURE.NO_INVENTORY_CAPTURE"))
            {
               quickOrderEntryUseInventory = QuickOrderEntryInventoryCaptureOption.NoInventory;
            }
            else
            {
               // Unlike most properties here, an unrecognized option does not fall back to a
               // default: any string outside the three known ones makes this getter throw.
               throw new System.IO.InvalidDataException();
            }
            return quickOrderEntryUseInventory;
         }
      }

      public QuickOrderEntryManualDiscountCaptureOption QuickOrderEntryManualDiscountCapture
      {
         get
         {
            QuickOrderEntryManualDiscountCaptureOption quickOrderEntryUseInventory;
            string type = GetCurrentlySetSettingOption("SR_QUICK_ORDER_ENTRY_MANUAL_DISCOUNTS", _user);
            // Null or CAPTURE_IN_SCREEN give DiscountCapture and NO_DISCOUNT_CAPTURE_IN_SCREEN
            // gives NoDiscountCapture.
            if (type == null || type.Equals("SR_QUICK_ORDER_ENTRY_MANUAL_DISCOUNTS.CAPTURE_IN_SCREEN"))
            {
               quickOrderEntryUseInventory = QuickOrderEntryManualDiscountCaptureOption.DiscountCapture;
            }
            else if (type.Equals("SR_QUICK_ORDER_ENTRY_MANUAL_DISCOUNTS.NO_DISCOUNT_CAPTURE_IN_SCREEN"))
            {
               quickOrderEntryUseInventory = QuickOrderEntryManualDiscountCaptureOption.NoDiscountCapture;
            }
            else
            {
               // Any other option string makes the getter throw instead of returning a default.
               throw new System.IO.InvalidDataException();
            }
            return quickOrderEntryUseInventory;
         }
      }

      /// <summary>
      /// Global read. Only ENABLED gives true; null, DISABLED and anything else give false.
      /// </summary>
      public bool OrderScanCusProdCodes
      {
         get
         {
            bool scan = false;
            string type = GetCurrentlySetSettingOption("GB_ORDER_SCAN_CUSTPRODCODES", null);
            if (type != null && type.Equals("GB_ORDER_SCAN_CUSTPRODCODES.DISABLED"))
            {
               scan = false;
            }
            else if (type != null && type.Equals("GB_ORDER_SCAN_CUSTPRODCODES.ENABLED"))
            {
               scan = true;
            }
            return scan;
         }
      }

      /// <summary>
      /// Null, ENABLED and unrecognized options give true; only DISABLED gives false.
      /// </summary>
      public bool CanPayAndCancelReceivablePaymentOutsideVisit
      {
         get
         {
            var typeName = GetCurrentlySetSettingOption("SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY", _user);
            var canPay = true;
            if (typeName == null || typeName.Equals("SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY.ENABLED"))
            {
               canPay = true;
            }
            else if (typeName.Equals("SR_PAYMENT_CREATION_OUTSIDE_OF_ACTIVITY.DISABLED"))
            {
               canPay = false;
            }
            return canPay;
         }
      }

      /// <summary>
      /// On Windows the setting is not read and the result is FollowBackgroundSynchronization.
      /// Elsewhere only FORCE_BACKGROUND_SYNCHRONIZATION changes it, and null or other options keep
      /// the follow mode.
      /// </summary>
      public CustomerModificationSynchronizationMode CustomerModificationSynchronizationMode
      {
         get
         {
            CustomerModificationSynchronizationMode synchronizationMode = CustomerModificationSynchronizationMode.FollowBackgroundSynchronization;
            if (BusinessLayerStateInternal.Instance.PlatformType != PlatformType.Windows)
            {
               var type = GetCurrentlySetSettingOption("SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE", _user);
               if (type != null && type.Equals("SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE.FOLLOW_AUTOMATIC_BACKGROUND_SYNCHRONIZATION"))
               {
                  synchronizationMode = CustomerModificationSynchronizationMode.FollowBackgroundSynchronization;
               }
               else if (type != null && type.Equals("SYNCH_CUSTOMERMODIFICATION_BACKGROUND_SYNCH_MODE.FORCE_BACKGROUND_SYNCHRONIZATION"))
               {
                  synchronizationMode = CustomerModificationSynchronizationMode.ForceBackgroundSynchronization;
               }
            }
            return synchronizationMode;
         }
      }

      /// <summary>
      /// On Windows the setting is not read and the result is No. Elsewhere null and unrecognized
      /// options also give No, while WIFI_ONLY and WIFI_AND_DATA map to their members.
      /// </summary>
      public DownloadSalesFolderDuringSynchronizationMode DownloadSalesFolderDuringSynchronizationMode
      {
         get
         {
            DownloadSalesFolderDuringSynchronizationMode folderDuringSynchronizationMode = DownloadSalesFolderDuringSynchronizationMode.No;
            if (BusinessLayerStateInternal.Instance.PlatformType != PlatformType.Windows)
            {
               var type = GetCurrentlySetSettingOption("SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH", _user);
               if (type != null && type.Equals("SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH.NO"))
               {
                  folderDuringSynchronizationMode = DownloadSalesFolderDuringSynchronizationMode.No;
               }
               else if (type != null && type.Equals("SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH.WIFI_ONLY"))
               {
                  folderDuringSynchronizationMode = DownloadSalesFolderDuringSynchronizationMode.WifiOnly;
               }
               else if (type != null && type.Equals("SYNCH_DOWNLOAD_SALESFOLDER_DURING_BLOB_SYNCH.WIFI_AND_DATA"))
               {
                  folderDuringSynchronizationMode = DownloadSalesFolderDuringSynchronizationMode.WifiAndData;
               }
            }
            return folderDuringSynchronizationMode;
         }
      }

      /// <summary>
      /// Null, ALLOWED and unrecognized options give true; only NOT_ALLOWED gives false.
      /// </summary>
      public bool IsOrderImportFromExcelAllowed
      {
         get
         {
            bool isOrderImportFromExcelAllowed = true;
            string type = GetCurrentlySetSettingOption("SR_IMPORT_ORDERS_FROM_EXCEL", _user);
            if (type == null || type.Equals("SR_IMPORT_ORDERS_FROM_EXCEL.ALLOWED"))
            {
               isOrderImportFromExcelAllowed = true;
            }
            else if (type.Equals("SR_IMPORT_ORDERS_FROM_EXCEL.NOT_ALLOWED"))
            {
               isOrderImportFromExcelAllowed = false;
            }
            return isOrderImportFromExcelAllowed;
         }
      }

      /// <summary>
      /// Static, so it has no user and always reads the global cache. Null, MONITORING_SCREEN and
      /// unrecognized options give MonitoringDetail; REALOGRAM_SCREEN gives Realograms.
      /// </summary>
      public static MonitoringResultDefaultScreen MonitoringResultDefaultScreen
      {
         get
         {
            var monitoringResultDefaultScreen = MonitoringResultDefaultScreen.MonitoringDetail;
            var typeName = GetCurrentlySetSettingOption("GB_MONITORING_RESULTS_ON_FRONTEND", null);
            if (typeName == null || typeName.Equals("GB_MONITORING_RESULTS_ON_FRONTEND.MONITORING_SCREEN"))
            {
               monitoringResultDefaultScreen = MonitoringResultDefaultScreen.MonitoringDetail;
            }
            else if (typeName.Equals("GB_MONITORING_RESULTS_ON_FRONTEND.REALOGRAM_SCREEN"))
            {
               monitoringResultDefaultScreen = MonitoringResultDefaultScreen.Realograms;
            }
            return monitoringResultDefaultScreen;
         }
      }

      /// <summary>
      /// Static global read. Null, FOLLOW_USER and unrecognized options give User; FOLLOW_CUSTOMER
      /// gives Customer.
      /// </summary>
      public static LastAnswerFollow LastAnswerFollow
      {
         get
         {
            var lastAnswerFollow = LastAnswerFollow.User;
            var type = GetCurrentlySetSettingOption("GB_LAST_ANSWER", null);
            if (type == null || type.Equals("GB_LAST_ANSWER.FOLLOW_USER"))
            {
               lastAnswerFollow = LastAnswerFollow.User;
            }
            else if (type.Equals("GB_LAST_ANSWER.FOLLOW_CUSTOMER"))
            {
               lastAnswerFollow = LastAnswerFollow.Customer;
            }
            return lastAnswerFollow;
         }
      }

      public bool IsMonitoringMultimediaUploadingEnabled
      {
         get
         {
            var typeName = GetCurrentlySetSettingOption("SR_UPLOAD_PHOTO_AS_MONITORING_ANSWER", _user);
            // True only for the exact ENABLED option; null and every other value give false.
            return typeName != null && typeName.Equals("SR_UPLOAD_PHOTO_AS_MONITORING_ANSWER.ENABLED");
         }
      }

      public bool IsEditConfirmedActivityStartTimeAllowed
      {
         get
         {
            var allow = false;
            var type = GetCurrentlySetSettingOption("SR_EDIT_START_TIME_OF_CONFIRMED_ACTIVITIES", _user);
            // Only ALLOW gives true; the DENY branch reassigns the initial false, so null, DENY
            // and unrecognized options all give false.
            if (type != null && type.Equals("SR_EDIT_START_TIME_OF_CONFIRMED_ACTIVITIES.ALLOW"))
            {
               allow = true;
            }
            else if (type == null || type.Equals("SR_EDIT_START_TIME_OF_CONFIRMED_ACTIVITIES.DENY"))
            {
               allow = false;
            }
            return allow;
         }
      }

      /// <summary>
      /// ENABLED maps to Both, while DURING_TRIP and END_OF_TRIP restrict deposits to one of the
      /// two. Null, DISABLED and unrecognized options give Disabled.
      /// </summary>
      public EnterDepositMode EnterDepositMode
      {
         get
         {
            EnterDepositMode enterDepositMode = EnterDepositMode.Disabled;
            var type = GetCurrentlySetSettingOption("SR_ENTER_DEPOSIT", _user);
            if (type == null || type.Equals("SR_ENTER_DEPOSIT.DISABLED"))
            {
               enterDepositMode = EnterDepositMode.Disabled;
            }
            else if (type.Equals("SR_ENTER_DEPOSIT.ENABLED"))
            {
               enterDepositMode = EnterDepositMode.Both;
            }
            else if (type.Equals("SR_ENTER_DEPOSIT.DURING_TRIP"))
            {
               enterDepositMode = EnterDepositMode.DuringTrip;
            }
            else if (type.Equals("SR_ENTER_DEPOSIT.END_OF_TRIP"))
            {
               enterDepositMode = EnterDepositMode.EndOfTrip;
            }
            return enterDepositMode;
         }
      }

      /// <summary>
      /// Null or ENABLED give true; DISABLED and unrecognized options give false.
      /// </summary>
      public bool IsImportPhotoToMonitoringAllowed
      {
         get
         {
            var importPhoto = false;
            var type = GetCurrentlySetSettingOption("SR_MONITORING_ALLOW_IMPORT_PHOTO", _user);
            if (type == null || type.Equals("SR_MONITORING_ALLOW_IMPORT_PHOTO.ENABLED"))
            {
               importPhoto = true;
            }
            else if (type.Equals("SR_MONITORING_ALLOW_IMPORT_PHOTO.DISABLED"))
            {
               importPhoto = false;
            }
            return importPhoto;
         }
      }

      internal PaymentCancellationOption PaymentCancellation
      {
         get
         {
            var paymentCancellationOption = PaymentCancellationOption.Disabled;
            var type = GetCurrentlySetSettingOption("SR_PAYMENTCANC", _user);
            // DISABLED is excluded before the switch. The remaining options map by day count, for
            // example 14DAYAFTER gives FourteenDaysAfter, and null or unmatched options keep
            // Disabled.
            if (type != null && !type.Equals("SR_PAYMENTCANC.DISABLED"))
            {
               switch (type)
               {
                  case "SR_PAYMENTCANC.1DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.OneDayAfter;
                     break;
                  case "SR_PAYMENTCANC.3DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.ThreeDayAfter;
                     break;
                  case "SR_PAYMENTCANC.5DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.FiveDayAfter;
                     break;
                  case "SR_PAYMENTCANC.7DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.SevenDayAfter;
                     break;
                  case "SR_PAYMENTCANC.14DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.FourteenDaysAfter;
                     break;
                  case "SR_PAYMENTCANC.21DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.TwentyOneDaysAfter;
                     break;
                  case "SR_PAYMENTCANC.28DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.TwentyEightDaysAfter;
                     break;
                  case "SR_PAYMENTCANC.31DAYAFTER":
                     paymentCancellationOption = PaymentCancellationOption.ThirtyOneDaysAfter;
                     break;
               }
            }
            return paymentCancellationOption;
         }
      }

      internal EditFinalOrderAvailabilityOptions EditFinalOrderPermission
      {
         get
         {
            var editOrderAvailability = EditFinalOrderAvailabilityOptions.Disabled;
            var typeName = GetCurrentlySetSettingOption("SR_EDIT_FINAL_ORDER", _user);
            // A null or empty value, DISABLED, and any option not in the switch keep Disabled. The
            // four listed options map to their members, for example MINE_UNTIL_SYNCH gives
            // MyOnlyUntilSynchronization.
            if (!string.IsNullOrEmpty(typeName) && !typeName.Equals("SR_EDIT_FINAL_ORDER.DISABLED"))
            {
               switch (typeName)
               {
                  case "SR_EDIT_FINAL_ORDER.ALL_UNTIL_CUTOFF":
                     editOrderAvailability = EditFinalOrderAvailabilityOptions.AllUntilCutoff;
                     break;
                  case "SR_EDIT_FINAL_ORDER.MINE_UNTIL_CUTOFF":
                     editOrderAvailability = EditFinalOrderAvailabilityOptions.MyOnlyUntilCutoff;
                     break;
                  case "SR_EDIT_FINAL_ORDER.MINE_UNTIL_SYNCH":
                     editOrderAvailability = EditFinalOrderAvailabilityOptions.MyOnlyUntilSynchronization;
                     break;
                  case "SR_EDIT_FINAL_ORDER.ANYTIME":
                     editOrderAvailability = EditFinalOrderAvailabilityOptions.Anytime;
                     break;
               }
            }
            return editOrderAvailability;
         }
      }

      /// <summary>
      /// Static global read. Null, GLOBAL and unrecognized options give false; only STSPECIFIC
      /// gives true.
      /// </summary>
      internal static bool ListingSalesTeamDependent
      {
         get
         {
            bool isSalesTeamDependent = false;
            string type = GetCurrentlySetSettingOption("GB_LISTINGMODE", null);
            if (type == null || type.Equals("GB_LISTINGMODE.GLOBAL"))
            {
               isSalesTeamDependent = false;
            }
            else if (type.Equals("GB_LISTINGMODE.STSPECIFIC"))
            {
               isSalesTeamDependent = true;
            }
            return isSalesTeamDependent;
         }
      }

      /// <summary>
      /// Null, ORD_ORDERID and unrecognized options give Original; only ORD_ORDERSTORNOID gives
      /// Separate.
      /// </summary>
      internal static CancellationRange OrderCancellationRange
      {
         get
         {
            var type = CancellationRange.Original;
            string typeName = GetCurrentlySetSettingOption("GB_ORDER_STORNO_ID_RANGE", null);
            if (typeName == null || typeName.Equals("GB_ORDER_STORNO_ID_RANGE.ORD_ORDERID"))
            {
               type = CancellationRange.Original;
            }
            else if (typeName.Equals("GB_ORDER_STORNO_ID_RANGE.ORD_ORDERSTORNOID"))
            {
               type = CancellationRange.Separate;
            }
            return type;
         }
      }

      /// <summary>
      /// Same two-way mapping for compensations: only ORD_COMPENSATIONSTORNOID gives Separate, and
      /// everything else gives Original.
      /// </summary>
      internal static CancellationRange CompensationCancellationRange
      {
         get
         {
            var type = CancellationRange.Original;
            string typeName = GetCurrentlySetSettingOption("GB_COMPENSATION_STORNO_ID_RANGE", null);
            if (typeName == null || typeName.Equals("GB_COMPENSATION_STORNO_ID_RANGE.ORD_COMPENSATIONID"))
            {
               type = CancellationRange.Original;
            }
            else if (typeName.Equals("GB_COMPENSATION_STORNO_ID_RANGE.ORD_COMPENSATIONSTORNOID"))
            {
               type = CancellationRange.Separate;
            }
            return type;
         }
      }

      /// <summary>
      /// Same two-way mapping for receivable payments: only RP_STORNOID gives Separate, and
      /// everything else gives Original.
      /// </summary>
      internal static CancellationRange ReceivablePaymentCancellationRange
      {
         get
         {
            var type = CancellationRange.Original;
            string typeName = GetCurrentlySetSettingOption("GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE", null);
            if (typeName == null || typeName.Equals("GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE.RP_ID"))
            {
               type = CancellationRange.Original;
            }
            else if (typeName.Equals("GB_RECEIVABLEPAYMENT_STORNO_ID_RANGE.RP_STORNOID"))
            {
               type = CancellationRange.Separate;
            }
            return type;
         }
      }

      /// <summary>
      /// The suffix names the decimal places: 0DD gives No, 1DD gives One, 3DD gives Three and 4DD
      /// gives Four. Null, 2DD and unrecognized options give Two.
      /// </summary>
      public static RoundEndPricesTo RoundEndPrices
      {
         get
         {
            var decimalPlace = RoundEndPricesTo.Two;
            string decimalPlaceName = GetCurrentlySetSettingOption("GB_DECIMALPLACE", null);
            if (decimalPlaceName == null || decimalPlaceName.Equals("GB_DECIMALPLACE.2DD"))
            {
               decimalPlace = RoundEndPricesTo.Two;
            }
            else if (decimalPlaceName.Equals("GB_DECIMALPLACE.1DD"))
            {
               decimalPlace = RoundEndPricesTo.One;
            }
            else if (decimalPlaceName.Equals("GB_DECIMALPLACE.0DD"))
            {
               decimalPlace = RoundEndPricesTo.No;
            }
            else if (decimalPlaceName.Equals("GB_DECIMALPLACE.3DD"))
            {
               decimalPlace = RoundEndPricesTo.Three;
            }
            else if (decimalPlaceName.Equals("GB_DECIMALPLACE.4DD"))
            {
               decimalPlace = RoundEndPricesTo.Four;
            }
            return decimalPlace;
         }
      }

      /// <summary>
      /// Null, UNIT and unrecognized options give UNIT; ROW and ROW_MINUNIT give ROW and
      /// ROWMINUNIT.
      /// </summary>
      internal static CalculateAndRoundDiscounts CalculateAndRoundDiscounts
      {
         get
         {
            var calculateAndRoundDiscounts = CalculateAndRoundDiscounts.UNIT;
            string typeName = GetCurrentlySetSettingOption("GB_PRCCALCMODE", null);
            if (typeName == null || typeName.Equals("GB_PRCCALCMODE.UNIT"))
            {
               calculateAndRoundDiscounts = CalculateAndRoundDiscounts.UNIT;
            }
            else if (typeName.Equals("GB_PRCCALCMODE.ROW"))
            {
               calculateAndRoundDiscounts = CalculateAndRoundDiscounts.ROW;
            }
            else if (typeName.Equals("GB_PRCCALCMODE.ROW_MINUNIT"))
            {
               calculateAndRoundDiscounts = CalculateAndRoundDiscounts.ROWMINUNIT;
            }
            return calculateAndRoundDiscounts;
         }
      }

      /// <summary>
      /// Only YES gives true; null, NO and anything else give false.
      /// </summary>
      internal static bool ProductPricesIncludeVAT
      {
         get
         {
            bool productPricesIncludeVat = false;
            string pricingIncludingVatName = GetCurrentlySetSettingOption("GB_PRICEINCVAT", null);
            if (pricingIncludingVatName == null || pricingIncludingVatName.Equals("GB_PRICEINCVAT.NO"))
            {
               productPricesIncludeVat = false;
            }
            else if (pricingIncludingVatName.Equals("GB_PRICEINCVAT.YES"))
            {
               productPricesIncludeVat = true;
            }
            return productPricesIncludeVat;
         }
      }

      /// <summary>
      /// Null, 4DD and unrecognized options give Four; 0DD to 3DD give No, One, Two and Three.
      /// </summary>
      internal static RoundRowDiscounts RoundRowDiscounts
      {
         get
         {
            var roundRowDiscounts = RoundRowDiscounts.Four;
            string typeName = GetCurrentlySetSettingOption("GB_ROWDISCROUND", null);
            if (typeName == null || typeName.Equals("GB_ROWDISCROUND.4DD"))
            {
               roundRowDiscounts = RoundRowDiscounts.Four;
            }
            else if (typeName.Equals("GB_ROWDISCROUND.1DD"))
            {
               roundRowDiscounts = RoundRowDiscounts.One;
            }
            else if (typeName.Equals("GB_ROWDISCROUND.2DD"))
            {
               roundRowDiscounts = RoundRowDiscounts.Two;
            }
            else if (typeName.Equals("GB_ROWDISCROUND.3DD"))
            {
               roundRowDiscounts = RoundRowDiscounts.Three;
            }
            else if (typeName.Equals("GB_ROWDISCROUND.0DD"))
            {
               roundRowDiscounts = RoundRowDiscounts.No;
            }
            return roundRowDiscounts;
         }
      }

      /// <summary>
      /// Null, 4DD and unrecognized options give FOURDD. The HALF1DD and HALF2DD options give the
      /// half-step members, and 0DD, 1DD and 2DD give NODD, ONEDD and TWODD.
      /// </summary>
      internal static CentRounding CentRounding
      {
         get
         {
            var centRounding = CentRounding.FOURDD;
            string typeName = GetCurrentlySetSettingOption("GB_TDROUND", null);
            if (typeName == null || typeName.Equals("GB_TDROUND.4DD"))
            {
               centRounding = CentRounding.FOURDD;
            }
            else if (typeName.Equals("GB_TDROUND.HALF1DD"))
            {
               centRounding = CentRounding.HALFONEDD;
            }
            else if (typeName.Equals("GB_TDROUND.1DD"))
            {
               centRounding = CentRounding.ONEDD;
            }
            else if (typeName.Equals("GB_TDROUND.HALF2DD"))
            {
               centRounding = CentRounding.HALFTWODD;
            }
            else if (typeName.Equals("GB_TDROUND.2DD"))
            {
               centRounding = CentRounding.TWODD;
            }
            else if (typeName.Equals("GB_TDROUND.0DD"))
            {
               centRounding = CentRounding.NODD;
            }
            return centRounding;
         }
      }

      /// <summary>
      /// Null, NONE and unrecognized options give NONE; 0VAT gives OVAT and RECENTVAT gives
      /// RECENTVAT.
      /// </summary>
      internal static CentRoundingForPP CentRoundingForPP
      {
         get
         {
            var centRoundingForPP = CentRoundingForPP.NONE;
            string typeName = GetCurrentlySetSettingOption("GB_VANDSROUND", null);
            if (typeName == null || typeName.Equals("GB_VANDSROUND.NONE"))
            {
               centRoundingForPP = CentRoundingForPP.NONE;
            }
            else if (typeName.Equals("GB_VANDSROUND.0VAT"))
            {
               centRoundingForPP = CentRoundingForPP.OVAT;
            }
            else if (typeName.Equals("GB_VANDSROUND.RECENTVAT"))
            {
               centRoundingForPP = CentRoundingForPP.RECENTVAT;
            }
            return centRoundingForPP;
         }
      }

      /// <summary>
      /// Null, 4DD and unrecognized options give FOURDD. HALF1DD, 1DD, 2DD and 0DD map to their
      /// members; unlike CentRounding there is no HALF2DD option here.
      /// </summary>
      internal static RoundVATTo RoundVATTo
      {
         get
         {
            var roundVatTo = RoundVATTo.FOURDD;
            string typeName = GetCurrentlySetSettingOption("GB_VATROUND", null);
            if (typeName == null || typeName.Equals("GB_VATROUND.4DD"))
            {
               roundVatTo = RoundVATTo.FOURDD;
            }
            else if (typeName.Equals("GB_VATROUND.HALF1DD"))
            {
               roundVatTo = RoundVATTo.HALFONEDD;
            }
            else if (typeName.Equals("GB_VATROUND.1DD"))
            {
               roundVatTo = RoundVATTo.ONEDD;
            }
            else if (typeName.Equals("GB_VATROUND.2DD"))
            {
               roundVatTo = RoundVATTo.TWODD;
            }
            else if (typeName.Equals("GB_VATROUND.0DD"))
            {
               roundVatTo = RoundVATTo.NODD;
            }
            return roundVatTo;
         }
      }

      /// <summary>
      /// Null, ROW and unrecognized options give ROW; only RECEIPT gives RECEIPT.
      /// </summary>
      internal static RoundVATAs RoundVATAs
      {
         get
         {
            var roundVatAs = RoundVATAs.ROW;
            string typeName = GetCurrentlySetSettingOption("GB_VATROUNDMODE", null);
            if (typeName == null || typeName.Equals("GB_VATROUNDMODE.ROW"))
            {
               roundVatAs = RoundVATAs.ROW;
            }
            else if (typeName.Equals("GB_VATROUNDMODE.RECEIPT"))
            {
               roundVatAs = RoundVATAs.RECEIPT;
            }
            return roundVatAs;
         }
      }

      /// <summary>
      /// Null, DELIVERY_DATE and unrecognized options give DeliveryDate; only CREATION_DATE gives
      /// CreationDate.
      /// </summary>
      internal static PricingDateMode PricingDateMode
      {
         get
         {
            var pricingDateMode = PricingDateMode.DeliveryDate;
            var type = GetCurrentlySetSettingOption("GB_PRCDATE", null);
            if (type == null || type.Equals("GB_PRCDATE.DELIVERY_DATE"))
            {
               pricingDateMode = PricingDateMode.DeliveryDate;
            }
            else if (type.Equals("GB_PRCDATE.CREATION_DATE"))
            {
               pricingDateMode = PricingDateMode.CreationDate;
            }
            return pricingDateMode;
         }
      }

      /// <summary>
      /// Only the listed radii are recognized, for example GB_DEF_SAFETY_RADIUS.150 gives 150.
      /// Null, NONE and any unlisted suffix give null; unlike ParseIntegerValue, a suffix such as
      /// 75 is not parsed.
      /// </summary>
      internal static int? DefaultSafetyRadius
      {
         get
         {
            int? defaultSafetyRadius = null;
            string value = GetCurrentlySetSettingOption("GB_DEF_SAFETY_RADIUS", null);
            if (value == null || value.Equals("GB_DEF_SAFETY_RADIUS.NONE"))
            {
               defaultSafetyRadius = null;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.20"))
            {
               defaultSafetyRadius = 20;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.30"))
            {
               defaultSafetyRadius = 30;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.50"))
            {
               defaultSafetyRadius = 50;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.100"))
            {
               defaultSafetyRadius = 100;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.150"))
            {
               defaultSafetyRadius = 150;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.200"))
            {
               defaultSafetyRadius = 200;
            }
            else if (value.Equals("GB_DEF_SAFETY_RADIUS.500"))
            {
               defaultSafetyRadius = 500;
            }
            return defaultSafetyRadius;
         }
      }

      /// <summary>
      /// Null, ERROR and unrecognized options give Error; only WARNING gives Warning.
      /// </summary>
      internal DriverLogCheckMode DriverLogCheckMode
      {
         get
         {
            var driverLogCheckMode = DriverLogCheckMode.Error;
            var type = GetCurrentlySetSettingOption("SR_DRIVER_LOG_CHECK", _user);
            if (type == null || type.Equals("SR_DRIVER_LOG_CHECK.ERROR"))
            {
               driverLogCheckMode = DriverLogCheckMode.Error;
            }
            else if (type.Equals("SR_DRIVER_LOG_CHECK.WARNING"))
            {
               driverLogCheckMode = DriverLogCheckMode.Warning;
            }
            return driverLogCheckMode;
         }
      }

      /// <summary>
      /// Null, DISABLED and unrecognized options give Disabled; ERROR and WARNING map to their
      /// members.
      /// </summary>
      internal ReceivablesDueTodayMustPaidOnVisitOption ReceivablesDueTodayMustPaidOnVisit
      {
         get
         {
            var receivablesDueTodayMustPaidOnVisit = ReceivablesDueTodayMustPaidOnVisitOption.Disabled;
            var type = GetCurrentlySetSettingOption("SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT", _user);
            if (type == null || type.Equals("SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT.DISABLED"))
            {
               receivablesDueTodayMustPaidOnVisit = ReceivablesDueTodayMustPaidOnVisitOption.Disabled;
            }
            else if (type.Equals("SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT.ERROR"))
            {
               receivablesDueTodayMustPaidOnVisit = ReceivablesDueTodayMustPaidOnVisitOption.Error;
            }
            else if (type.Equals("SR_RECEIVABLE_DUE_TODAY_MUST_PAID_ON_VISIT.WARNING"))
            {
               receivablesDueTodayMustPaidOnVisit = ReceivablesDueTodayMustPaidOnVisitOption.Warning;
            }
            return receivablesDueTodayMustPaidOnVisit;
         }
      }

      /// <summary>
      /// Empties both setting caches and resets the three lazy values, so the next read of any
      /// property goes back to the database or the XML repository. Instance fields are untouched,
      /// so existing objects keep their user and simply query again.
      /// </summary>
      internal static void ClearConfigurations()
      {
         _cache.Clear();
         _cacheNotUser.Clear();
         _orderScreenMode = null;
         _oneCodebaseConfigurationXml = null;
         _assortmentMode = null;
      }

      /// <summary>
      /// Returns the option string for settingId, loading it on a cache miss. A null from the
      /// database is stored like any value, so a missing option is not queried again until
      /// ClearConfigurations.
      /// </summary>
      private static string GetCurrentlySetSettingOption(string settingId, User user)
      {
         string value;
         if (user != null)
         {
            // A new user gets an empty inner map before the load. If the database call then
            // throws, the map remains without settingId, and the next call retries through the
            // else-if branch.
            if (!_cache.ContainsKey(user))
            {
               _cache.Add(user, new Dictionary<string, string>());
               CacheCurrentlySetSettingOption(settingId, user);
            }
            else if (!_cache[user].ContainsKey(settingId))
            {
               CacheCurrentlySetSettingOption(settingId, user);
            }
            // Reached only after one of the branches above has added settingId, so the indexer
            // finds the key.
            value = _cache[user][settingId];
         }
         else
         {
            // Without a user, a failed load adds no entry, so the next call tries the database
            // again.
            if (!_cacheNotUser.ContainsKey(settingId))
            {
               CacheCurrentlySetSettingOption(settingId, null);
            }

            value = _cacheNotUser[settingId];
         }

         return value;
      }

      /// <summary>
      /// Parses the segment after the first dot as an integer, so "X.45" gives 45, and null, empty
      /// or whitespace return defaultValue. A value with no dot throws IndexOutOfRangeException and
      /// a non-numeric segment throws FormatException. With several dots only the second segment is
      /// used.
      /// </summary>
      private int ParseIntegerValue(string value, int defaultValue)
      {
         var result = defaultValue;
         if (!string.IsNullOrWhiteSpace(value))
         {
            result = int.Parse(value.Split('.')[1]);
         }
         return result;
      }

      /// <summary>
      /// Callers must have created the user's inner map and must know settingId is absent, because
      /// Dictionary.Add throws on a duplicate key.
      /// </summary>
      private static void CacheCurrentlySetSettingOption(string settingId, User user)
      {
         if (user != null)
         {
            if (user.SecurityRole != null)
            {
               // The role's SecurityRoleInternalId becomes @roleManagementId and is matched
               // against SecurityRole.SR_ID in the role subquery.
               _cache[user].Add(settingId, GetCurrentlySetSettingOptionFromDatabase(settingId, user.SecurityRole.SecurityRoleInternalId));
            }
            else
            {
               // A user without a security role is queried with a null role id, so, as with global
               // reads, only the global or default option item can match.
               _cache[user].Add(settingId, GetCurrentlySetSettingOptionFromDatabase(settingId, null));
            }
         }
         else
         {
            _cacheNotUser.Add(settingId, GetCurrentlySetSettingOptionFromDatabase(settingId, null));
         }
      }

      private static string GetCurrentlySetSettingOptionFromDatabase(string settingId, int? roleManagementId)
      {
         // Runs SettingOptionStatement as a scalar query, passing settingId as a string parameter
         // and roleManagementId as a nullable int. The result is the chosen HOID_IntID, or null
         // when none of the three subqueries found a row.
         return DatabaseContext.Current.Database.ExecuteScalar<string>(
            SettingOptionStatement,
            true,
            new DbStringParameter("settingId", settingId, true),
            new DbIntParameter("roleManagementId", roleManagementId)
         );
      }

      /// <summary>
      /// Null, ENABLED and unrecognized options give true; only DISABLED gives false.
      /// </summary>
      public bool IsPrintingAndSharingDraftDocumentsEnabled
      {
         get
         {
            var isEnabled = true;
            var setting = GetCurrentlySetSettingOption("SR_PRINTING_AND_SHARING_OF_NOT_FINALIZED_DOCS", _user);
            if (setting == null || setting.Equals("SR_PRINTING_AND_SHARING_OF_NOT_FINALIZED_DOCS.ENABLED"))
            {
               isEnabled = true;
            }
            else if (setting.Equals("SR_PRINTING_AND_SHARING_OF_NOT_FINALIZED_DOCS.DISABLED"))
            {
               isEnabled = false;
            }
            return isEnabled;
         }
      }

      /// <summary>
      /// Read from the global cache. Null, YES and unrecognized options give true; only NO gives
      /// false.
      /// </summary>
      public bool IsPauseActivityAllowed
      {
         get
         {
            var isEnabled = true;
            var setting = GetCurrentlySetSettingOption("GB_PAUSEACTIVITY", null);
            if (setting == null || setting.Equals("GB_PAUSEACTIVITY.YES"))
            {
               isEnabled = true;
            }
            else if (setting.Equals("GB_PAUSEACTIVITY.NO"))
            {
               isEnabled = false;
            }
            return isEnabled;
         }
      }
   }
}
