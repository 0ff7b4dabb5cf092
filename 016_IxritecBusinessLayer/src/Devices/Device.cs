/*
 * Represents one row of Devices, loaded either by its internal id or as the preferred device of a
 * user, and writes four descriptive columns back with Save. Both constructors query one row, throw
 * when nothing matches, and share FillFieldsFromDataReader to set the properties. The owning user
 * is not read until User is first accessed, through a Lazy built from the stored user id. Save
 * keys the update on DeviceInternalId, so it changes the row the object was loaded from.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Devices
{
    public class Device
    {
        #region private members

        const string DeviceStatement = @"
         select Devices.DEV_ID as DeviceInternalId,
                Devices.DEV_Desc as Description,
                Devices.USR_ID as UserId,
                Devices.DEV_FEVersion as FrontEndVersion,
                Devices.DEV_Type as Type,
                Devices.DEV_Model as Model,
                Devices.DEV_OperatingSystem as OperationSystem,
                Devices.DEV_RealID as Id
         from Devices
         where Devices.DEV_ID = @devId";

        /// <summary>
        /// The ORDER BY puts devices whose DEV_FLAGS has the FlagSynchronized bit set ahead of the
        /// rest, and LIMIT 1 keeps the first. For example, flags 3 gives 3 &amp; 2 = 2 and wins
        /// over flags 1, which gives 0. Among devices with the same bit value, this query fixes no
        /// order.
        /// </summary>
        const string DeviceStatementForUser = @"
         select Devices.DEV_ID as DeviceInternalId,
                Devices.DEV_Desc as Description,
                Devices.USR_ID as UserId,
                Devices.DEV_FEVersion as FrontEndVersion,
                Devices.DEV_Type as Type,
                Devices.DEV_Model as Model,
                Devices.DEV_OperatingSystem as OperationSystem,
                Devices.DEV_RealID as Id
         from Devices
         where Devices.USR_ID = @usrId
           order by (Devices.DEV_FLAGS & @flagSynchronized) desc limit 1";

        const string UpdateStatement = @"
         update Devices 
            set DEV_FEVersion = @feVersion,
                DEV_Type = @type,
                DEV_Model = @model,
                DEV_OperatingSystem = @operatingSystem
            where DEV_ID = @deviceId";

        /// <summary>
        /// Set by FillFieldsFromDataReader to a closure over the user id read there, so no user
        /// query runs until User is accessed.
        /// </summary>
        Lazy<User> _user;

        #endregion

        internal Device(int deviceInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DeviceStatement, false,
                new DbIntParameter("devId", deviceInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        internal Device(User user)
        {
            // The chosen row depends on the flags of all the user's devices; a user with no
            // devices gets RecordNotFoundException.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DeviceStatementForUser, false,
                new DbIntParameter("usrId", user.UserInternalId), new DbIntParameter("flagSynchronized", FlagSynchronized)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        internal static int FlagSynchronized
        {
            get
            {
                return 2;
            }
        }

        public string FrontEndVersion { get; internal set; }

        public string Type { get; internal set; }

        public string Model { get; internal set; }

        public string OperationSystem { get; internal set; }

        public int DeviceInternalId { get; internal set; }

        public string Id { get; internal set; }

        public string Description { get; internal set; }

        internal User User { get { return _user.Value; } }

        /// <summary>
        /// Writes only the front-end version, type, model and operating system; Description, Id and
        /// the user link are not in UpdateStatement and keep their stored values.
        /// </summary>
        internal void Save()
        {
            var parameters = new List<DbParameter>();
            parameters.Add(new DbStringParameter("feVersion", FrontEndVersion, true));
            parameters.Add(new DbStringParameter("type", Type, true));
            parameters.Add(new DbStringParameter("model", Model, true));
            parameters.Add(new DbStringParameter("operatingSystem", OperationSystem, true));
            parameters.Add(new DbIntParameter("deviceId", DeviceInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStatement, false, parameters.ToArray());
        }

        void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column becomes 0 through GetValueOrDefault.
            DeviceInternalId = dataReaderRow.GetIntValue("DeviceInternalId").GetValueOrDefault();
            Description = dataReaderRow.GetStringValue("Description", true);
            Id = dataReaderRow.GetStringValue("Id", true);
            FrontEndVersion = dataReaderRow.GetStringValue("FrontEndVersion", true);
            Type = dataReaderRow.GetStringValue("Type", true);
            Model = dataReaderRow.GetStringValue("Model", true);
            OperationSystem = dataReaderRow.GetStringValue("OperationSystem", true);

            var userId = dataReaderRow.GetIntValue("UserId");
            _user = new Lazy<User>(() =>
            {
                // A device without a user id yields a null User instead of a failed lookup, and
                // the Lazy caches that null like any other result.
                if (!userId.HasValue)
                {
                    return null;
                }

                return new User(userId.Value);
            });
        }
    }   
}
