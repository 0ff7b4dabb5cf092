/*
 * Holds the cars keyed by CAR_ID, sorted by license plate, and creates each Car on demand through
 * Load. For a user that is not synchronized, the base query gets the extra condition " and 1 = 2",
 * which is never true, so the collection yields no cars. IsAnyCar then answers false without
 * touching the database.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class CarCollection : BusinessObjectCollection<int, Car>
    {
        /// <summary>
        /// Only used to test whether any row exists; any returned row means there is at least one
        /// car.
        /// </summary>
        private const string IsAnyCarStatement =
            @"
         select 1
           from Car";

        private readonly User _user;
        /// <summary>
        /// Stays null until IsAnyCar first runs, then caches the answer for the life of this
        /// collection. Cars added after that are not reflected.
        /// </summary>
        private bool? _isAnyCar;

        internal CarCollection(User user) : base(
            "CAR_ID", "Car", user.IsSynchronizedUser ? string.Empty : " and 1 = 2")
        {
            _user = user;

            SetItemsOrder(new SortingDescription("Car.CAR_LicensePlate", SortingDirection.Ascending));
        }

        internal bool IsAnyCar()
        {
            if (!_isAnyCar.HasValue)
            {
                if (_user.IsSynchronizedUser)
                {
                    using (DbDataReaderRow isAnyCarRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsAnyCarStatement, true))
                    {
                        _isAnyCar = isAnyCarRow != null;
                    }
                }
                else
                {
                    _isAnyCar = false;
                }
            }

            return _isAnyCar.Value;
        }

        public Car GetCar(int carInternalId)
        {
            return GetObjectByInternalId(carInternalId);
        }

        public Car GetCarAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Called by the base collection when an item is requested by key. It hands the
        /// collection's user to the Car, which later scopes the car's drivers' logs to that user.
        /// </summary>
        protected override Car Load(int primaryKey)
        {
            return new Car(primaryKey, _user);
        }
    }
}
