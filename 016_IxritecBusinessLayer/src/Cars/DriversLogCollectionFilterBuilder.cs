/*
 * Builds optional conditions on CarBook to narrow a DriversLogCollection: in-progress logs only
 * (no end mileage), final logs only (end mileage set), one car, or one user. Each call appends one
 * Filter whose fragment starts with "and", so the conditions combine. Requesting both in-progress
 * and final therefore matches nothing. The parameter names filterCarId and filterUserId differ
 * from the collection's own carId and userId.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class DriversLogCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyInProgressStatement =
           @"
         and (CarBook.CB_MileageAtEnd is null)";

        private const string OnlyFinalDriversLogsStatement =
           @"
         and (CarBook.CB_MileageAtEnd is not null)";

        private const string OnlyCarStatement =
           @"
         and (CarBook.CAR_ID = @filterCarId)";

        private const string OnlyUserStatement =
            @"
         and (CarBook.USR_ID = @filterUserId)";

        public void FitlerInProgressDriversLog()
        {
            AddFilter(new Filter(OnlyInProgressStatement));
        }

        public void FitlerFinalDriversLogs()
        {
            AddFilter(new Filter(OnlyFinalDriversLogsStatement));
        }

        public void FitlerDriversLogsWithCar(Car car)
        {
            // The car's id is read at the time of this call, not when the query later runs.
            AddFilter(new Filter(OnlyCarStatement, new DbIntParameter("filterCarId", car.CarInternalId)));
        }

        public void FitlerDriversLogsCreatedByUser(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("filterUserId", user.UserInternalId)));
        }
    }
}
