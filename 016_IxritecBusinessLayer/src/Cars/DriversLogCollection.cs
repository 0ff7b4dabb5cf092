/*
 * Holds CarBook rows keyed by CB_ID, scoped either to one car or to one user depending on which
 * constructor is used. Load creates items on demand and first reads only CB_MileageAtEnd to pick
 * the subclass: a non-null end mileage gives a FinalDriversLog, and a null one gives an
 * InProgressDriversLog. AddDriversLog returns a NewDriversLog bound to the collection's user and
 * car. The car is null for the user-scoped collection. Further conditions can be layered on
 * through LoadItems with a DriversLogCollectionFilterBuilder.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class DriversLogCollection : BusinessObjectCollection<int, DriversLog>
    {
        private const string OnlyUserStatement =
           @"
         and (CarBook.USR_ID = @userId)";

        private const string OnlyCarStatement =
           @"
         and (CarBook.CAR_ID = @carId)";

        /// <summary>
        /// A lightweight probe: only the end mileage is read, to choose the subclass, before that
        /// subclass runs its own full query.
        /// </summary>
        private const string DriversLogStatusStatement =
            @"
         select CarBook.CB_MileageAtEnd as MileageAtEnd
           from CarBook
          where CarBook.CB_ID = @cbId";

        private readonly User _userOwner;
        private readonly Car _carOwner;

        internal DriversLogCollection(User user, Car car) : base(
            "CB_ID", "CarBook", OnlyCarStatement, new DbIntParameter("carId", car.CarInternalId))
        {
            _userOwner = user;
            _carOwner = car;

            // Newest dates come first. Rows on the same date are ordered by start mileage, highest
            // first, so two trips on one day starting at 1200 and 1000 list the 1200 trip first.
            SetItemsOrder(
                new SortingDescription("CarBook.CB_Date", SortingDirection.Descending),
                new SortingDescription("CarBook.CB_MileageAtStart", SortingDirection.Descending) /*Order of running trips is sometimes wrong. Dates are the same, mileage is not...*/);
        }

        internal DriversLogCollection(User user) : base(
            "CB_ID", "CarBook", OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId))
        {
            _userOwner = user;
            _carOwner = null;

            // The user-scoped collection breaks ties on the same date by CB_ID, highest first,
            // instead of by start mileage.
            SetItemsOrder(
                new SortingDescription("CarBook.CB_Date", SortingDirection.Descending),
                new SortingDescription("CarBook.CB_ID", SortingDirection.Descending));
        }

        public NewDriversLog AddDriversLog()
        {
            // The log is not stored in this collection here. In the user-scoped collection
            // _carOwner is null, so the new log has no car.
            return new NewDriversLog(_userOwner, _carOwner);
        }

        public DriversLog GetDriversLog(int driversLogInternalId)
        {
            return GetObjectByInternalId(driversLogInternalId);
        }

        public DriversLog GetDriversLogAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(DriversLogCollectionFilterBuilder filterBuilder)
        {
            // The cast selects the base overload. Without it this call would resolve to this same
            // method and recurse.
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        protected override DriversLog Load(int primaryKey)
        {
            return LoadDriversLog(primaryKey);
        }

        private DriversLog LoadDriversLog(int primaryKey)
        {
            DriversLog driversLog;

            // Each loaded item costs two queries: this status probe and the subclass constructor's
            // own select.
            using (DbDataReaderRow driversLogRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DriversLogStatusStatement, true, new DbIntParameter("cbId", primaryKey)))
            {
                if (driversLogRow == null)
                {
                    throw new RecordNotFoundException();
                }

                int? mileageAtEnd = driversLogRow.GetIntValue("MileageAtEnd");

                // For example, a row whose CB_MileageAtEnd is 15230 yields a FinalDriversLog,
                // while a null value yields an InProgressDriversLog.
                driversLog = mileageAtEnd.HasValue ? (DriversLog)new FinalDriversLog(primaryKey, _userOwner) : new InProgressDriversLog(primaryKey, _userOwner);
            }

            return driversLog;
        }
    }
}
