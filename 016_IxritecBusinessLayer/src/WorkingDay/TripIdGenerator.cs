/*
 * Builds a trip id from the current date, the user, and the number of trips found for that user
 * from that date.
 */
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
   internal class TripIdGenerator
   {
      internal string GenerateTripId(User user)
      {
         var realId = CurrentDateTime.Instance.Get().ToString("yyMMdd");
         // Keeps the first four digits of the user id and left-pads them with zeros: user 42 gives
         // 0042, and user 123456 gives 1234.
         var tempId = "0000" + new string(user.UserInternalId.ToString().ToCharArray().Take(4).ToArray());
         tempId = tempId.Substring(tempId.Length - 4, 4);

         int tripIncrementer = 1;

         var tripCollection = new TripCollection(user);
         var filter = new TripCollectionFilterBuilder();
         filter.FilterTripsForUser(user);
         filter.FilterTripsFromDate(CurrentDateTime.Instance.Get());

         tripCollection.LoadItems(filter);
         // If two trips are already found, the id ends in 3.
         tripIncrementer += tripCollection.Count();
         realId = realId + tempId + tripIncrementer.ToString();

         return realId;
      }
   }
}
