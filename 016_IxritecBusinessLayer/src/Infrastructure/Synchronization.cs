/*
 * Finds the lowest-id device in Devices whose flags include the synchronized bit, and the user
 * joined to such a device, and caches each as a Device or User built from its id. Each getter
 * queries only while its field is null, so a miss is retried on the next call and a hit is reused
 * for this object's lifetime.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Infrastructure
{
   internal class Synchronization
   {
      /// <summary>
      /// ANDing with the flag and comparing to the same flag requires every bit of it to be set, so
      /// other bits on DEV_FLAGS don't exclude a row; ordering by DEV_ID with limit 1 picks the
      /// lowest id.
      /// </summary>
      private const string SynchronizedDeviceIdSqlStatement = @"
      select Devices.DEV_ID as DeviceId
      from Devices 
      where (Devices.DEV_FLAGS & @flagSynchronized ) = @flagSynchronized 
      order by Devices.DEV_ID asc limit 1";

      /// <summary>
      /// The inner join drops flagged devices that have no matching User_tab row before the limit
      /// applies, so this user can belong to a different device than GetDevice returns.
      /// </summary>
      private const string SynchronizedUserSqlStatement = @"
      select User_tab.USR_ID as UserId 
      from Devices
           join User_tab
             on User_tab.USR_ID = Devices.USR_ID  
      where (Devices.DEV_FLAGS & @flagSynchronized ) = @flagSynchronized 
      order by Devices.DEV_ID asc limit 1";

      private Device _currentDevice;
      private User _synchronizedUser;


      public User GetUser()
      {
         if(_synchronizedUser == null)
         {

            using(var dbReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SynchronizedUserSqlStatement, false,
                                          new DbIntParameter("flagSynchronized", Device.FlagSynchronized)))
            {
               // A null reader leaves the id null, so nothing is cached and the getter returns
               // null.
               int? synchronizedUserId = dbReader?.GetIntValue("UserId");
               if(synchronizedUserId != null)
                  _synchronizedUser = new User((int)synchronizedUserId);
            }

         }
         return _synchronizedUser;
      }

      public Device GetDevice()
      {
         if(_currentDevice == null)
         {
            using(var dbReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SynchronizedDeviceIdSqlStatement, false,
                                          new DbIntParameter("flagSynchronized", Device.FlagSynchronized)))
            {
               int? synchronizedDeviceId = dbReader?.GetIntValue("DeviceId");
               if(synchronizedDeviceId != null)
                  _currentDevice = new Device((int)synchronizedDeviceId);
            }
         }
         return _currentDevice;
      }
   }
}
