/*
 * Lists the daily points of one user, keyed by date and ordered by ascending local date.
 * SetDailyPoint inserts a point for a new date or updates an existing one, saves it through the
 * repository and then refreshes the collection; Load builds items on demand from the database.
 */
using System;
using Ixritec.BusinessLayer.Activities.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    public class DailyPointCollection : BusinessObjectCollection<DateTime, DailyPoint>
    {
        /// <summary>
        /// Appended to the base query so only the given user's rows are listed.
        /// </summary>
        private const string OnlyUserStatement = @"
         and DailyStartEndPoint.USR_ID = @userId ";

        private readonly DailyPointRepository _dailyPointRepository;
        private readonly User _user;

       public DailyPointCollection(User user)
            : base(
            "DSEP_Date",
            "DailyStartEndPoint",
            OnlyUserStatement,
            new DbIntParameter("userId", user.UserInternalId))
        {
            _dailyPointRepository = new DailyPointRepository(user);
            _user = user;
             // Sorting on the date converted to local time keeps the order by local day.
             SetItemsOrder(new[] { new SortingDescription("datetime(DailyStartEndPoint.DSEP_Date,'localtime')", SortingDirection.Ascending) });
        }

        public DailyPoint GetDailyPoint(DateTime date)
        {
            return (GetObjectByInternalId(date));
        }

        public DailyPoint GetDailyPointAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// On an existing point, null arguments leave the stored values unchanged, so a value
        /// cannot be cleared through this method; a new point stores the arguments as given.
        /// </summary>
        public void SetDailyPoint(DateTime date, LocationTypePoint? startLocationTypePoint,
            LocationTypePoint? endLocationTypePoint, TimeSpan? startTime)
        {
            var item = GetDailyPoint(date);

            if (item == null)
            {
                item = new DailyPoint(date,startLocationTypePoint,endLocationTypePoint,startTime);
                InsertItem(item);
            }
            else
            {
                if (startLocationTypePoint != null)
                {
                    item.StartLocationTypePoint = startLocationTypePoint.Value;
                }
                if (endLocationTypePoint != null)
                {
                    item.EndLocationTypePoint = endLocationTypePoint.Value;
                }
                if (startTime != null)
                {
                    item.StartTime = startTime;
                }
            }
            _dailyPointRepository.Save(item);
            // Refreshes after saving so the collection reflects what was just stored.
            RefreshCollectionAfterSave();

        }

        /// <summary>
        /// The key is the date; the user comes from the constructor.
        /// </summary>
        protected override DailyPoint Load(DateTime primaryKey)
        {
            return new DailyPoint(primaryKey, _user);
        }
    }
}
