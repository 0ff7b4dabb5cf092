/*
 * Collection of trips for one user, stored under TRIP_ID in the Trip table. Items are loaded one
 * by one as Trip objects, and new ones are bound to the collection's user.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
    public class TripCollection : BusinessObjectCollection<int, Trip>
    {
        private readonly User _user;

        internal TripCollection(User user)
            : base("TRIP_ID", "Trip")
        {
            _user = user;
            // Sorts by a null-start test first, then by TRIP_Start converted to local time.
            SetItemsOrder(new SortingDescription("Trip.TRIP_Start is null, datetime(Trip.TRIP_Start, 'localtime')", SortingDirection.Descending));
        }

        public Trip GetTrip(int tripInternalId)
        {
            return GetObjectByInternalId(tripInternalId);
        }

        public Trip GetTripAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The new trip has no Start until StartTrip runs, so it reports NotStarted only after a
        /// Start or End write.
        /// </summary>
        public Trip AddTrip()
        {
            var trip = new Trip(_user);
            InsertItem(trip);
            return trip;
        }

        public void RemoveTrip(Trip trip)
        {
            DeleteItem(trip);
        }

        public IEnumerable<int> LoadItems(TripCollectionFilterBuilder filterBuilder)
        {
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        /// <summary>
        /// Each primary key triggers its own Trip query, which throws RecordNotFoundException when
        /// the row is gone.
        /// </summary>
        protected override Trip Load(int primaryKey)
        {
            return new Trip(primaryKey);
        }
    }
}
