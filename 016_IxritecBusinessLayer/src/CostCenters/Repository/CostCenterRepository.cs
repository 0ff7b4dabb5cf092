/*
 * Stores per-activity cost center durations, in whole seconds, in AppointmentCostCenter. The open
 * tracking segment is kept in TemporaryCostCenter. All statements run through the current
 * DatabaseContext. SaveActivityCostCenter inserts a row for a new cost center and activity pair
 * and otherwise adds to the existing row. FinalizeTracking compares the activity's actual duration
 * with the sum already stored and books any shortfall on the cost center flagged as default. The
 * temporary-table methods keep a single row, which GetCurrentlyTrackedCostCenter reads back as the
 * cost center and its start time.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.CostCenters.Repository
{
    internal class CostCenterRepository
    {
        private const string InsertCostCenterStatement = @"
         insert into AppointmentCostCenter(
            ACC_CostCenter, 
            APP_ID, 
            ACC_Duration)
         values (
            @costCenterId,
            @activityId,
            @duration)";

        /// <summary>
        /// Adds to the stored duration rather than replacing it, so repeated segments on one cost
        /// center accumulate.
        /// </summary>
        private const string UpdateCostCenterStatement = @"
         update AppointmentCostCenter 
            set ACC_Duration = ACC_Duration + @duration
         where ACC_CostCenter = @costCenterId 
           and APP_ID = @activityId";

        private const string ExistsCostCenterStatement = @"
         select 1
           from AppointmentCostCenter 
         where AppointmentCostCenter.ACC_CostCenter = @costCenterId 
           and AppointmentCostCenter.APP_ID = @activityId";

        private const string DeleteCostCentersActivityStatement = @"
         delete from AppointmentCostCenter 
         where APP_ID = @activityId";

        /// <summary>
        /// The bitwise test matches items whose flags contain the default bit; limit 1 with no
        /// ordering picks one row if several items carry the flag.
        /// </summary>
        private const string DefaultCostCenterStatement = @"
         select Codelist.CL_KEY as CodelistItemInternalId
         from Codelist
         where Codelist.CL_ID = @clId
           and (Codelist.CL_Flags & @defaultFlag) = @defaultFlag limit 1";

        private const string SumDurationCostCentersActivityStatement = @"
         select sum(AppointmentCostCenter.ACC_Duration) as Duration
           from AppointmentCostCenter 
         where AppointmentCostCenter.APP_ID = @activityId";

        private const string GetCurrentCostCenterFromTmpTableStatement = @"
         select TemporaryCostCenter.CostCenterId as CostCenterId,
                TemporaryCostCenter.StartTracking as StartTracking
         from TemporaryCostCenter limit 1";

        private const string DeleteTemporaryCostCentersStatement = @"
         delete from TemporaryCostCenter";

        private const string InsertTemporaryCostCenterStatement = @"
         insert into TemporaryCostCenter(
            CostCenterId,  
            StartTracking)
         values (
            @costCenterId,
            @startTracking
            )";

        /// <summary>
        /// ANDed with CL_Flags in DefaultCostCenterStatement to find the default cost center.
        /// </summary>
        private const int DefaultCostCenterFlag = 1;

        /// <summary>
        /// Checks for an existing row first, then either inserts one or increments the stored
        /// seconds.
        /// </summary>
        internal void SaveActivityCostCenter(CodelistItem codelistItem, Activity activity, TimeSpan durationCostCenter)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsCostCenterStatement
                , cacheCommand: true
                , parameters: new[]
                {
                    new DbIntParameter("costCenterId", codelistItem.CodelistItemInternalId),
                    new DbIntParameter("activityId", activity.GetActivityInternalId())
                }))
            {
                if (dataReaderRow == null)
                {
                    // No row yet for this pair, so the rounded seconds become the initial
                    // duration.
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertCostCenterStatement
                        , cacheCommand: true
                        , parameters: new[] 
                        { new DbIntParameter("costCenterId", codelistItem.CodelistItemInternalId)
                        , new DbIntParameter("activityId", activity.ActivityInternalId)
                        , new DbIntParameter("duration", GetTotalSeconds(durationCostCenter)) });
                }
                else
                {
                    // Example: a stored 120 seconds plus a 45-second segment gives 165.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCostCenterStatement
                       , cacheCommand: true
                       , parameters: new[]
                       { new DbIntParameter("duration", GetTotalSeconds(durationCostCenter))
                       , new DbIntParameter("costCenterId", codelistItem.CodelistItemInternalId)
                       , new DbIntParameter("activityId", activity.ActivityInternalId) });
                }
            }
        }

        internal void RemoveAllTrackingOnActivity(Activity activity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCostCentersActivityStatement
                , cacheCommand: true
                , parameters: new[]
                { new DbIntParameter("activityId", activity.ActivityInternalId) });
        }

        /// <summary>
        /// Does nothing when no default cost center exists. Otherwise it books only a positive gap.
        /// Example: an actual duration of 600.4 s rounds to 600; with 450 stored, 150 seconds go to
        /// the default cost center.
        /// </summary>
        internal void FinalizeTracking(Activity activity)
        {
            var defaultCostCenter = GetDefaultCostCenter();
            if (defaultCostCenter != null)
            {
                var totalActivitySeconds = GetTotalSeconds(activity.ActualDuration);
                var totalCostCenterDuration = 0;
                using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SumDurationCostCentersActivityStatement
                    , cacheCommand: true
                    , parameters: new[]
                    { new DbIntParameter("activityId", activity.ActivityInternalId) }))
                {
                    // SUM yields null when the activity has no rows; both that and a missing row
                    // become 0.
                    totalCostCenterDuration = dataReaderRow?.GetIntValue("Duration") ?? 0;

                }
                // When the stored seconds already reach or exceed the activity duration, nothing
                // is added.
                if (totalActivitySeconds > totalCostCenterDuration)
                {
                    // The four-argument TimeSpan constructor takes days, hours, minutes and
                    // seconds, so the gap is passed as seconds.
                    SaveActivityCostCenter(defaultCostCenter, activity, new TimeSpan(0, 0, 0, totalActivitySeconds - totalCostCenterDuration));
                }
            }
        }

        /// <summary>
        /// Returns null when no cost center carries the default flag; otherwise it resolves the key
        /// through CodelistItemCollection, with a null key becoming 0.
        /// </summary>
        private CodelistItem GetDefaultCostCenter()
        {
            CodelistItem defaultCostCenter;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DefaultCostCenterStatement
               , cacheCommand: true
               , parameters: new[]
               {
                    new DbIntParameter("clId", (int)CodelistItemId.CostCenter),
                    new DbIntParameter("defaultFlag", DefaultCostCenterFlag)
               }))
            {
                defaultCostCenter = dataReaderRow == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, dataReaderRow.GetIntValue("CodelistItemInternalId").GetValueOrDefault());
            }
            return defaultCostCenter;
        }

        /// <summary>
        /// Returns null when the temporary table is empty or its CostCenterId is null.
        /// </summary>
        internal Tuple<CodelistItem, DateTime> GetCurrentlyTrackedCostCenter()
        {
            Tuple<CodelistItem, DateTime> result = null;
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCurrentCostCenterFromTmpTableStatement
               , cacheCommand: true))
            {
                var costCenterId = dataReaderRow?.GetIntValue("CostCenterId");
                if(costCenterId != null)
                {
                    // Builds a new CodelistItem from the stored id instead of looking it up. A
                    // null start time becomes default(DateTime).
                    result = new Tuple<CodelistItem, DateTime>(new CodelistItem(CodelistItemId.CostCenter, costCenterId.Value), dataReaderRow.GetDateTimeValue("StartTracking").GetValueOrDefault());
                }
            }
            return result;
        }

        internal void DeleteCostCentersFromTemporaryTable()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryCostCentersStatement, true);
        }

        internal void InsertCostCenterInTemporaryTable(CodelistItem costCenter, DateTime startTracking)
        {
            // Clearing first keeps at most one row, which the limit 1 read relies on.
            DeleteCostCentersFromTemporaryTable();
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryCostCenterStatement
                , cacheCommand: true
                , parameters: new DbParameter[]
                {
                    new DbIntParameter("costCenterId", costCenter.CodelistItemInternalId),
                    new DbDateTimeParameter("startTracking", startTracking)
                });
        }

        /// <summary>
        /// Rounds half away from zero, so 2.5 s becomes 3 and 2.4 s becomes 2. Convert.ToInt32
        /// throws OverflowException for values outside the int range.
        /// </summary>
        private int GetTotalSeconds(TimeSpan duration)
        {
            return Convert.ToInt32(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero));
        }
    }
}
