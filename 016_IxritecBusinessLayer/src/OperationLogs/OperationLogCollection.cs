using System.Collections.Generic;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.OperationLogs
{
    /// <summary>
    /// Lists logs of the user's device that belong to this user or to no user.
    /// </summary>
    public class OperationLogCollection : BusinessObjectCollection<int, OperationLog>
    {
        User _user;

        const string Condition =
                                   @" and DEV_ID = @devId 
                                          and (   USR_ID is null
                                               or USR_ID = @userId)";

        internal OperationLogCollection(User user) : base("OL_ID", "OperationLog",
                                                          Condition,
                                                          new Infrastructure.Database.DbWrappers.DbIntParameter("devId", user.Device.DeviceInternalId),
                                                          new Infrastructure.Database.DbWrappers.DbIntParameter("userId", user.UserInternalId))
        {
            this._user = user;
            // Newest first, with the id settling logs that share the same time.
            this.SetItemsOrder(new SortingDescription("OperationLog.OL_DateTime", SortingDirection.Descending), new SortingDescription("OperationLog.OL_ID", SortingDirection.Descending));
        }

 
        /// <summary>
        /// Restituisce il log con l'id specificato o null se il log non esiste.
        /// </summary>
        /// <param name="operationLogInternalId">Id di sistema del log da controllare.</param>
        /// <returns>Log specificato dal parametro o null.</returns>
        public OperationLog GetOperationLog(int operationLogInternalId)
        {
            return base.GetObjectByInternalId(operationLogInternalId);
        }

        /// <summary>
        /// Restituisce il log alla posizione specificata dalla collezione o null se non esiste un log a quella posizione.
        /// </summary>
        /// <param name="index">Posizione del log nella collezione.</param>
        /// <returns>Log nella parte specificata dalla collezione o null.</returns>
        public OperationLog GetOperationLogAtIndex(int index)
        {
            return base.GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(OperationLogCollectionFilterBuilder filters)
        {
            return base.LoadItems(filters);
        }

        /// <summary>
        /// Each item is loaded on demand with the collection's user, so the device filter of the
        /// log constructor applies.
        /// </summary>
        protected override OperationLog Load(int operationLogInternalId)
        {
            return new OperationLog(operationLogInternalId, this._user);
        }


    }
}
