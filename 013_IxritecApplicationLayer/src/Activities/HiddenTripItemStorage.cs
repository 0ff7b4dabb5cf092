/*
 * Keeps a per-trip record of hidden activities in the TripHiddenItems table, whose key allows one
 * row per trip and item pair. Each operation runs its database work through
 * CustomTaskScheduler.Schedule against the shared AlDatabase of ApplicationSessionContext.
 * InitHiddenTripItemsAsync creates the table, so it must run before the other calls. Most methods
 * act only on the current trip and do nothing when there is none. The end point's hidden state is
 * kept in the same table as a row with item id -2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Activities
{
   internal class HiddenTripItemStorage
   {
      private const string CreateTableStatement =
         @"
         CREATE TABLE IF NOT EXISTS ""TripHiddenItems""
         (
            ""TripId"" integer NOT NULL
           ,""ItemId"" integer NOT NULL
           ,PRIMARY KEY (""TripId"", ""ItemId"")
         )";

      /// <summary>
      /// Has no where clause, so it empties the table for every trip, not just the current one.
      /// </summary>
      private const string DeleteAllOldItemsStatement =
         @"
         delete from TripHiddenItems";

      private const string DeleteItemStatement =
         @"
         delete from TripHiddenItems
         where TripId = @tripId
           and ItemId = @itemId";

      private const string InsertItemStatement =
         @"
         insert into TripHiddenItems(
            TripId,
            ItemId)
         values(
            @tripId,
            @itemId)";

      private const string SelectItemStatement =
         @"
         select ItemId as ItemId
           from TripHiddenItems
         where TripId = @tripId
           and ItemId = @itemId";

      private const string SelectItemsStatement =
      @"
         select ItemId as ItemId
           from TripHiddenItems
         where TripId = @tripId";

      private static HiddenTripItemStorage _instance;
      /// <summary>
      /// Created on first access and reused after that.
      /// </summary>
      public static HiddenTripItemStorage Instance
      {
         get
         {
            if(_instance == null)
            {
               _instance = new HiddenTripItemStorage();
            }
            return _instance;
         }
      }
            
      internal async Task InitHiddenTripItemsAsync()
      {
         await CustomTaskScheduler.Schedule(() =>
         {
            ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(CreateTableStatement);
         });
      }

      /// <summary>
      /// Rows are removed only for activities whose status is Scheduled, Confirmed, InProgress or
      /// Opened. Activities in any other status stay hidden.
      /// </summary>
      internal async Task DeleteHiddenActivitiesAsync(List<Activity> activities)
      {
         if(ApplicationSessionContext.Instance.CurrentTrip != null)
         {
            await CustomTaskScheduler.Schedule(() =>
            {
               // Where is lazy, so the status filter is evaluated inside the scheduled work while
               // the loop runs.
               var activitiesToDelete = activities.Where(x =>
                  x.Status.Equals(ActivityStatus.Scheduled) ||
                  x.Status.Equals(ActivityStatus.Confirmed) ||
                  x.Status.Equals(ActivityStatus.InProgress) ||
                  x.Status.Equals(ActivityStatus.Opened)
               );
               foreach(var activity in activitiesToDelete)
               {
                  ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(DeleteItemStatement,
                        true,
                        new DbIntParameter("tripId", ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId),
                        new DbIntParameter("itemId", activity.ActivityInternalId)
                     );
               }
            });
         }
      }

      /// <summary>
      /// The date argument is not used. The row is keyed only by trip and the end-point item id -2.
      /// </summary>
      internal async Task HidingEndPointAsync(DateTime date)
      {
         if(ApplicationSessionContext.Instance.CurrentTrip != null)
         {
            await CustomTaskScheduler.Schedule(() =>
            {
               ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(InsertItemStatement,
                        false,
                        new DbIntParameter("tripId", ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId),
                        new DbIntParameter("itemId", -2)
                     );
            });
         }
      }

      internal async Task HidingActivityAsync(Activity activity)
      {
         if(ApplicationSessionContext.Instance.CurrentTrip != null)
         {
            await CustomTaskScheduler.Schedule(() =>
            {
               ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(InsertItemStatement,
                        false,
                        new DbIntParameter("tripId", ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId),
                        new DbIntParameter("itemId", activity.ActivityInternalId)
                     );
            });
         }
      }

      /// <summary>
      /// Reports whether the current trip has the end-point row with item id -2. It returns false
      /// when there is no current trip.
      /// </summary>
      internal async Task<bool> IsHiddenEndPointAsync()
      {
         bool retValue = false;
         if(ApplicationSessionContext.Instance.CurrentTrip != null)
         {
            await CustomTaskScheduler.Schedule(() =>
            {
               using(var dataReader = ApplicationSessionContext.Instance.AlDatabase.ExecuteQueryTopOne(SelectItemStatement,
                  true,
                  new DbIntParameter("tripId", ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId),
                  new DbIntParameter("itemId", -2))
               )
               {
                  // A non-null reader counts as the row being present. The result is written
                  // inside the scheduled lambda and read after the await completes.
                  retValue = dataReader != null;
               }
            });
         }
         return retValue;
      }

      /// <summary>
      /// Returns the item ids stored for the current trip. If the end point is hidden, the list
      /// also holds -2; for example, one hidden activity 17 plus a hidden end point gives [17, -2].
      /// The list is empty when there is no current trip.
      /// </summary>
      internal async Task<List<int>> GetHiddenActivitiesAsync()
      {
         var ret = new List<int>();
         if(ApplicationSessionContext.Instance.CurrentTrip != null)
         {
            await CustomTaskScheduler.Schedule(() =>
            {
               using(var dataReader = ApplicationSessionContext.Instance.AlDatabase.ExecuteQuery(SelectItemsStatement,
                  true,
                  new DbIntParameter("tripId", ApplicationSessionContext.Instance.CurrentTrip.BlTrip.TripInternalId))
               )
               {
                  foreach(var data in dataReader)
                  {
                     // A null ItemId becomes 0 through GetValueOrDefault.
                     ret.Add(data.GetIntValue("ItemId").GetValueOrDefault());
                  }
               }
            });
         }
         return ret;
      }

      /// <summary>
      /// Unlike the other methods, this runs even without a current trip, and it clears hidden rows
      /// for all trips.
      /// </summary>
      internal async Task DeleteAllHiddenActivitiesAsync()
      {
         await CustomTaskScheduler.Schedule(() =>
         {
            ApplicationSessionContext.Instance.AlDatabase.ExecuteNonQuery(DeleteAllOldItemsStatement);
         });
      }
   }
}
