/*
 * Writes personal distribution lists and their members to the DistributionList and
 * DistributionListMember tables. Delete removes the list row and all member rows in one
 * transaction. Save chooses insert or update from whether the list has an id, assigns a generated
 * id to a new list, and, when the member collection has been loaded, replaces all member rows with
 * the distinct users it holds. If the Save transaction fails, a newly assigned id is cleared so
 * the object looks unsaved again.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.DistributionLists.Repository
{
    /// <summary>
    /// Holds no state; each call reads DatabaseContext.Current, so it works against whichever
    /// database is current at the time of the call.
    /// </summary>
    internal class PersonalDistributionListRepository
    {
        // @distlId, @name, @owner, @private
        private const string InsertDistributionListStatement = @"
         insert into DistributionList(
            DISTL_ID,            
            DISTL_Name,
            DISTL_Owner,
            DISTL_Private)
         values (
            @distlId,            
            @name,
            @owner,
            @private)";

        // params Name, Owner, Private, DistributionListInternalId
        private const string UpdateDistributionListStatement = @"
         update DistributionList set                        
            DISTL_Name = @name,
            DISTL_Owner = @owner,
            DISTL_Private = @private
         where DISTL_ID = @distlId";

        /// <summary>
        /// Removes only the list row; the member rows are removed by
        /// DeleteDistributionListMemberStatement, which Save also uses.
        /// </summary>
        private const string DeleteDistributionListStatement =
            @"
         delete from DistributionList
         where DISTL_ID = @distlId";

        // param DistributionListInternalId
        private const string DeleteDistributionListMemberStatement = @"
         delete from DistributionListMember
         where DISTL_ID = @distlId";

        /// <summary>
        /// Inserts one row per list member; Save keeps the user ids distinct per list before using
        /// it.
        /// </summary>
        private const string InsertDistributionListMemberStatement =
            @"
         insert into DistributionListMember(
            DISTL_ID,
            USR_ID)
         values (
            @distlId,
            @usrId)";

        public void Delete(PersonalDistributionList distributionList)
        {
            // Both deletes run within one transaction, the list row first and then every member
            // row with the same id.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteDistributionListStatement, false,
                                                              new DbIntParameter("distlId",
                                                                                 distributionList.DistributionListInternalId));
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteDistributionListMemberStatement, false,
                                                              new DbIntParameter("distlId",
                                                                                 distributionList.DistributionListInternalId));
                });
        }

        internal void Save(PersonalDistributionList distributionList, User owner)
        {
            // Captured before the transaction because the insert branch sets the id; the failure
            // handler uses this flag, not HasValue, to decide whether to clear it.
            var isNew = !distributionList.DistributionListInternalId.HasValue;
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    // A list that already has an id is updated, and a new one is inserted with a
                    // freshly generated id.
                    if (distributionList.DistributionListInternalId.HasValue)
                    {
                        // The update rewrites the name, the owner and the private flag, and the
                        // owner passed in replaces the stored one.
                        DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDistributionListStatement, false,
                                                                  new DbStringParameter("name", distributionList.Name, true),
                                                                  new DbIntParameter("owner", owner.UserInternalId),
                                                                  new DbBoolParamter("private",
                                                                                     distributionList.Type ==
                                                                                     DistributionListType.Personal),
                                                                  new DbIntParameter("distlId",
                                                                                     distributionList
                                                                                         .DistributionListInternalId));
                    }
                    else
                    {
                        // The id is generated for the owner's Device and the DistributionList
                        // table before the row exists, so the insert supplies DISTL_ID itself.
                        var idGenerator = new DatabaseIdGenerator(owner.Device);
                        // The id is set on the object before the insert; if the transaction fails,
                        // it is cleared again, so the next save runs an insert.
                        distributionList.DistributionListInternalId = idGenerator.GenerateTabId(DatabaseTable.DistributionList);

                        // Private is stored from Type == Personal, and
                        // PersonalDistributionList.Type returns Personal, so the flag is written
                        // as true.
                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertDistributionListStatement, false,
                                                                  new DbIntParameter("distlId",
                                                                                     distributionList
                                                                                         .DistributionListInternalId),
                                                                  new DbStringParameter("name", distributionList.Name, true),
                                                                  new DbIntParameter("owner", owner.UserInternalId),
                                                                  new DbBoolParamter("private",
                                                                                     distributionList.Type ==
                                                                                     DistributionListType.Personal));

                        // Rebinds the member collection, which a new list created with no parent
                        // id, to the new id so that later loads read this list's rows; this also
                        // creates the lazy collection if nothing had touched Members before.
                        distributionList.Members.SetParentId(distributionList.DistributionListInternalId.Value);
                    }
                    // members have been loaded
                    if (distributionList.Members.IsLoaded)
                    {
                        // All stored member rows for the list are removed and then the current
                        // members are inserted, so removals made in memory reach the table; when
                        // the collection was not loaded, the stored rows are left alone.
                        DatabaseContext.Current.Database.ExecuteNonQuery(DeleteDistributionListMemberStatement, false,
                                                                  new DbIntParameter("distlId",
                                                                                     distributionList
                                                                                         .DistributionListInternalId));
                        // to get distinct member
                        var added = new List<int>();
                        foreach (var member in distributionList.Members)
                        {
                            // Skips a user already inserted during this save, so members 5, 7, 5
                            // insert rows for 5 and 7 only.
                            if (!added.Contains(member.UserInternalId))
                            {
                                DatabaseContext.Current.Database.ExecuteNonQuery(InsertDistributionListMemberStatement, false,
                                                                          new DbIntParameter("distlId",
                                                                                             distributionList
                                                                                                 .DistributionListInternalId),
                                                                          new DbIntParameter("usrId",
                                                                                             member.UserInternalId));
                                added.Add(member.UserInternalId);
                            }
                        }
                    }
                }, () =>
                {
                    // Only a list that had no id when Save began loses its id; an update that
                    // fails keeps its stored id.
                    if (isNew)
                    {
                        distributionList.DistributionListInternalId = null;
                    }
                });
        }
    }
}
