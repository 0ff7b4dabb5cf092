/*
 * Holds the distribution lists visible to one user, keyed by DISTL_ID: the lists that user owns
 * plus every non-private list. The base collection is given the select column, the table and that
 * visibility condition; when it needs an object it calls Load, which checks DISTL_Private to build
 * either a personal or a global list. New personal lists are added here unsaved, and removal
 * deletes their rows first.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class DistributionListCollection : BusinessObjectCollection<int, DistributionList>
    {
        private const string DataSourceStatement = @"
         DistributionList";

        /// <summary>
        /// Appended to the base query with the owner's id, so the private lists of other users are
        /// left out.
        /// </summary>
        private const string OnlyUserStatement = @"
         and (DISTL_Owner = @userId
             or DISTL_Private = 0)";
        private readonly User _owner;


        private const string IsPrivateStatement = @"
         select DISTL_Private
         from DistributionList
         where DISTL_ID = @distlId";

        internal DistributionListCollection(User owner)
            : base(@"DISTL_ID as DistributionListId", DataSourceStatement, OnlyUserStatement,
                   new DbIntParameter("userId", owner.UserInternalId))
        {
            this._owner = owner;
        }

        public DistributionList GetDistributionList(int distributionListInternalId)
        {
            return this.GetObjectByInternalId(distributionListInternalId);
        }

        public DistributionList GetDistributionListAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        public PersonalDistributionList AddDistributionList()
        {
            // Exists only in memory until the caller calls Save on it; Owner is set so that Save
            // stores this user as the owner.
            var personalDistributionList = new PersonalDistributionList
                                           {
                                               Owner = this._owner
                                           };
            this.InsertItem(personalDistributionList);
            return personalDistributionList;
        }

        /// <summary>
        /// Deleting the rows runs first, so if it throws, the item stays in the collection.
        /// </summary>
        public void RemoveDistributionList(PersonalDistributionList personalDistributionList)
        {
            personalDistributionList.Delete();
            this.DeleteItem(personalDistributionList);
        }

        public IEnumerable<int> LoadItems(DistributionListCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override DistributionList Load(int primaryKey)
        {
            DistributionList distributionList;
            // Under the visibility condition, the private lists this collection holds belong to
            // its user, which is why Owner is set to that user.
            if (DatabaseContext.Current.Database.ExecuteScalar<bool>(IsPrivateStatement, true,
                                                              new DbIntParameter("distlId", primaryKey)))
            {
                distributionList = new PersonalDistributionList(primaryKey)
                                   {
                                       Owner = this._owner
                                   };
            }
            else
            {
                distributionList = new GlobalDistributionList(primaryKey);
            }
            return distributionList;
        }
    }
}
