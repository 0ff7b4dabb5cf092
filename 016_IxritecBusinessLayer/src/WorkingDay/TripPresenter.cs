/*
 * Finds the user's running trip by filtering the user's trips and taking the first match, or null.
 * When no trip is running, it falls back to adding a new trip to the user's collection.
 */
using System.Linq;

using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
   public class TripPresenter
   {
      public Trip GetActualRunningTrip(User user)
      {
         var allTrips = new TripCollection(user);
         var filter = new TripCollectionFilterBuilder();
         filter.FilterActualRunningTrip();
         filter.FilterTripsForUser(user);
         allTrips.LoadItems(filter);
         return allTrips.FirstOrDefault();
      }

      internal Trip GetNewTrip(User user)
      {
         return user.Trips.AddTrip();
      }

      internal Trip GetRunningOrNewTrip(User user)
      {
         return GetActualRunningTrip(user) ?? GetNewTrip(user);
      }
   }
}
