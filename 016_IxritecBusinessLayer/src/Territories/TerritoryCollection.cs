/*
 * Defines which territory rows a territory collection covers. It gives the shared collection base
 * the Territory table, its TER_ID key and a default SQL condition chosen by constructor. The
 * choices are all territories or only root ones, the topmost territories a user holds, or the
 * direct children of one territory. Load is the override that turns a key into a Territory, which
 * reads that row again by id. LoadItems lets callers narrow the set further with a territory
 * filter builder.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Territories
{
    public class TerritoryCollection : BusinessObjectCollection<int, Territory>
    {
        /// <summary>
        /// Keeps a territory only if the user holds it and no other held territory is its ancestor.
        /// A hold counts as primary, or as secondary with a validity range covering the current
        /// date. The left join against children of held territories, with the is null test, drops
        /// the nested ones. Example: held paths "1.5" and "1.5.12" leave only territory 5. A
        /// missing TUS_From or TUS_Till counts as open, and date() compares days only.
        /// </summary>
        private const string OnlyTopLevelTerritoriesForUserStatement =
            @"
        and Territory.TER_ID in (
           select PrimaryAndSecondaryTerritories.TER_ID
              from 
                 (select Territory.TER_ID
               where (select 1 
                         from UserPrimaryTerritoriesView 
                         where UserPrimaryTerritoriesView.USR_ID = @usr_id 
                           and Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID) 
                       or exists (select 1 
                         from TerritoryUserSecondary 
                         where TerritoryUserSecondary.USR_ID = @usr_id
                           and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime) 
                           and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
                           and Territory.TER_ID = TerritoryUserSecondary.TER_ID))
                as PrimaryAndSecondaryTerritories 
                           left outer join
            (select Child.TER_ID
                  from ( select Territory.TER_ID, Territory.TER_IDPath
                         from Territory as Territory
                         where exists (select 1 
                                       from UserPrimaryTerritoriesView 
                                       where UserPrimaryTerritoriesView.USR_ID = @usr_id 
                                         and Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID)  
                            or exists (select 1 
                                       from TerritoryUserSecondary 
                                       where TerritoryUserSecondary.USR_ID = @usr_id 
                                         and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                         and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
                                         and Territory.TER_ID = TerritoryUserSecondary.TER_ID)
                       ) as Parent
                    join Territory as Child 
                      on    Child.TER_IDPath like Parent.TER_IDPath || '%'
                      and   Child.TER_ID <> Parent.TER_ID) as ChildrenOfPrimaryAndSecondaryTerritories 
             on PrimaryAndSecondaryTerritories.TER_ID = ChildrenOfPrimaryAndSecondaryTerritories.TER_ID 
            where ChildrenOfPrimaryAndSecondaryTerritories.TER_ID is null)";

        private const string OnlySubTerritoriesForTerritoryStatement =
            @"
      and Territory.TER_Super_ID = @super_id ";


        public TerritoryCollection(bool hierarchy)
            : base(primaryKeyFieldName: "TER_ID", dataSource: "Territory")
        {
            // With hierarchy false no condition is added, so every territory is included.
            if (hierarchy)
            {
                AddDefaultCondition("and Territory.TER_Super_ID is null");
            }
        }

        /// <summary>
        /// The current date is read once here, so the secondary-assignment check uses the moment
        /// the collection was built, not the moment it is loaded.
        /// </summary>
        internal TerritoryCollection(User user)
            : base(primaryKeyFieldName: "TER_ID", dataSource: "Territory",
                defaultConditionStatement: OnlyTopLevelTerritoriesForUserStatement,
                defaultConditionParameters: new DbParameter[]
                {
                    new DbIntParameter("usr_id", user.UserInternalId),
                    new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())
                })
        {
        }

        internal TerritoryCollection(Territory territory)
            : base(primaryKeyFieldName: "TER_ID", dataSource: "Territory",
                defaultConditionStatement: OnlySubTerritoriesForTerritoryStatement,
                defaultConditionParameters: new DbIntParameter("super_id", territory.TerritoryInternalId))
        {
        }

        public Territory GetTerritory(int index)
        {
            return GetObjectAtIndex(index);
        }

        public Territory GetTerritoryByInternalId(int territoryInternalId)
        {
            return GetObjectByInternalId(territoryInternalId);
        }

        public IEnumerable<int> LoadItems(TerritoryCollectionFilterBuilder filterBuilder)
        {
            // The cast selects the base overload; without it, overload resolution would pick this
            // method again and recurse without end.
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        /// <summary>
        /// Each key costs its own query, since the Territory constructor reads the row by id.
        /// </summary>
        protected override Territory Load(int primaryKey)
        {
            return new Territory(primaryKey);
        }
    }
}
