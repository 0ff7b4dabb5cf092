/*
 * Adds optional narrowing conditions to a user collection query. Each public method wraps one SQL
 * fragment and its named parameters in a Filter and passes it to AddFilter. Every fragment starts
 * with AND and tests USR_ID, so several filters read as further conjuncts. Several fragments
 * resolve territory membership the same way: a user belongs to a territory as its primary user or
 * through a TerritoryUserSecondary row. Descendant territories are found by matching TER_IDPath
 * prefixes.
 */
using System;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class UserCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// The subselect orders matching devices by DEV_ID and takes one row, so at most one user
        /// passes this filter: the owner of the lowest-numbered device with the synchronized bits
        /// set. The bitwise test requires every bit of the flag, so a device with extra flags still
        /// counts.
        /// </summary>
        private const string SynchronizerdUserSqlCondition = @"
      AND (USR_ID in (select User_tab.USR_ID as UserId 
      from Devices
           join User_tab
             on User_tab.USR_ID = Devices.USR_ID  
      where (Devices.DEV_FLAGS & @flagSynchronized ) = @flagSynchronized  
      order by Devices.DEV_ID asc limit 1))";

        /// <summary>
        /// Matches users assigned to any territory strictly below one the given user holds. The
        /// given user's territories count only if primary, or secondary and valid on the current
        /// date. The assigned users come from the union of primary and secondary links, where no
        /// date range is checked. The TER_IDPath &gt; comparison excludes the held territory
        /// itself: with held path "1.5", the path "1.5.12" starts with it and sorts after it, so it
        /// qualifies, while "1.5" itself does not.
        /// </summary>
        private const string SubordinatesSqlCondition = @"
      AND (USR_ID in (select UserToTerritory.USR_ID
                 from Territory as SubordinatesTerritory
                 join (
                      select USR_ID, TER_ID
                      from UserPrimaryTerritoriesView
                      union
                      select USR_ID, TER_ID
                      from TerritoryUserSecondary
                 ) as UserToTerritory
                   on UserToTerritory.TER_ID = SubordinatesTerritory.TER_ID
                 where SubordinatesTerritory.TER_ID in (
                            select UserSubTerritory.TER_ID
                            from (
                                 select Territory.TER_ID, Territory.TER_IDPath
                                 from Territory
                                 where exists (
                                              select 1
                                              from UserPrimaryTerritoriesView
                                              where UserPrimaryTerritoriesView.USR_ID = @usrId
                                                and UserPrimaryTerritoriesView.TER_ID = Territory.TER_ID
                                       )
                                       or
                                       exists (
                                              select 1
                                              from TerritoryUserSecondary
                                              where TerritoryUserSecondary.USR_ID = @usrId
                                                and TerritoryUserSecondary.TER_ID = Territory.TER_ID
                                                and coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime)
                                                and coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
                                       )
                            ) as UserTerritory
                            join Territory as UserSubTerritory
                              on UserSubTerritory.TER_IDPath like UserTerritory.TER_IDPath || '%'
                             and UserSubTerritory.TER_IDPath > UserTerritory.TER_IDPath
                       )))";

        /// <summary>
        /// Negated equality removes just the one user id and leaves all others.
        /// </summary>
        private const string AllExceptUserSqlCondition = @" AND NOT (USR_ID = @excludedUserId)";

        /// <summary>
        /// Covers only the direct children of the given territory, found by TER_Super_ID, not
        /// deeper levels. Secondary links count when their From and Till bounds are missing or
        /// include today. Today here is the database's local date from date('now', 'localtime'),
        /// not the CurrentDateTime value other filters bind.
        /// </summary>
        private const string PrimaryAndSecondaryUsersFromSubTerritoriesSqlCondition = @"
      AND (USR_ID in (  with subterritories as (select TER_ID   
                                                from Territory  
                                               where Territory.TER_Super_ID = @superId)  
                      select USR_ID  
                        from UserPrimaryTerritoriesView  
                       where TER_ID in (select TER_ID from subterritories)  
                       union  
                      select USR_ID  
                        from TerritoryUserSecondary  
                       where TER_ID in (select TER_ID from subterritories)  
                         and (TerritoryUserSecondary.TUS_From is null or TerritoryUserSecondary.TUS_From <= date('now', 'localtime'))  
                         and (TerritoryUserSecondary.TUS_Till is null or TerritoryUserSecondary.TUS_Till >= date('now', 'localtime')) ))";

        /// <summary>
        /// First collects the territory plus every territory whose path starts with its path. It
        /// then lists each user with the ST_ID of a territory they hold there, as primary or as
        /// currently valid secondary. The case expression keeps a user and ST_ID pair only if the
        /// user's anchor territory for that ST_ID lies in the subtree. The anchor is the smallest
        /// primary TER_ID with that ST_ID if any exist, otherwise the smallest secondary one; with
        /// neither, the pair is kept. Example: primary on 7 and 20 with the same ST_ID, subtree
        /// holding only 20, gives min 7, so that pair is dropped.
        /// </summary>
        private const string PrimaryAndSecondaryUsersFromTerritoryAndSubTerritoriesSqlCondition = @"
      AND (USR_ID in (  with    territories as (select TER_ID 
                                                  from Territory 
                                                 where Territory.TER_IDPath like (select TER_IDPath 
                                                                                    from Territory 
                                                                                   where TER_ID = @territoryId) || '%')
                      select AvailableUsers.USR_ID 
                        from (select UserPrimaryTerritoriesView.USR_ID, 
                                     Territory.ST_ID 
                                from UserPrimaryTerritoriesView 
                                join Territory 
                                  on Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID 
                               where UserPrimaryTerritoriesView.TER_ID in (select TER_ID from territories) 
                               union 
                              select TerritoryUserSecondary.USR_ID, 
                                     Territory.ST_ID 
                                from TerritoryUserSecondary 
                                join Territory 
                                  on Territory.TER_ID = TerritoryUserSecondary.TER_ID 
                               where TerritoryUserSecondary.TER_ID in (select TER_ID from territories) 
                                 and (TerritoryUserSecondary.TUS_From is null or TerritoryUserSecondary.TUS_From <= date('now', 'localtime')) 
                                 and (TerritoryUserSecondary.TUS_Till is null or TerritoryUserSecondary.TUS_Till >= date('now', 'localtime'))) as AvailableUsers 
                       where case when (select count(UserPrimaryTerritoriesView.USR_ID) 
                                          from UserPrimaryTerritoriesView 
                                          join Territory 
                                            on Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID 
                                         where UserPrimaryTerritoriesView.USR_ID = AvailableUsers.USR_ID 
                                           and Territory.ST_ID = AvailableUsers.ST_ID) > 0 
                                  then ((select min(UserPrimaryTerritoriesView.TER_ID) 
                                           from UserPrimaryTerritoriesView 
                                           join Territory 
                                             on Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID 
                                          where Territory.ST_ID = AvailableUsers.ST_ID 
                                            and UserPrimaryTerritoriesView.USR_ID = AvailableUsers.USR_ID) in(select TER_ID from territories)) 
                                  else (case when (select count(TerritoryUserSecondary.USR_ID) 
                                                     from TerritoryUserSecondary 
                                                     join Territory 
                                                       on Territory.TER_ID = TerritoryUserSecondary.TER_ID 
                                                    where TerritoryUserSecondary.USR_ID = AvailableUsers.USR_ID 
                                                      and Territory.ST_ID = AvailableUsers.ST_ID) > 0 
                                             then ((select min(TerritoryUserSecondary.TER_ID) 
                                                      from TerritoryUserSecondary 
                                                      join Territory 
                                                        on Territory.TER_ID = TerritoryUserSecondary.TER_ID 
                                                     where Territory.ST_ID = AvailableUsers.ST_ID 
                                                       and TerritoryUserSecondary.USR_ID = AvailableUsers.USR_ID) in(select TER_ID from territories)) 
                                             else 1 
                                        end)
                              end  ))";

        /// <summary>
        /// Selects users who placed orders for the customer in a status counted here: created,
        /// accepted, delivered or shipped, or cancelled only when ORD_STORNOID is set. The where 1
        /// = 1 lets each further condition start with and.
        /// </summary>
        private const string AllUserWithFinalOrdersSqlCondition = @"
         and USR_ID in (select Order_tab.USR_ID
                          from 
         Order_tab 
            left outer join Customer as Wholesaler 
              on Wholesaler.CUS_ID = Order_tab.DST_ID
            left outer join Codelist
              on Codelist.CL_Key = Order_tab.ORD_Type
             and Codelist.CL_ID = @clId
                         where 1 = 1  
                           
         and (   (Order_tab.ORD_Status = @ordStatusCreated)
              or ((Order_tab.ORD_Status = @ordStatusCancelled) and (Order_tab.ORD_STORNOID is not null))
              or (Order_tab.ORD_Status = @ordStatusAccepted)
              or (Order_tab.ORD_Status = @ordStatusDelivered)
              or (Order_tab.ORD_Status = @ordStatusShipped))
                           
         and Order_tab.CUS_ID = @customerId)";

        public void FilterSynchronizedUser()
        {
            // Device.FlagSynchronized is bound as an int so the fragment can mask DEV_FLAGS with
            // it.
            AddFilter(new Filter(SynchronizerdUserSqlCondition,
                new DbIntParameter("flagSynchronized", Device.FlagSynchronized)));
        }

        public void FilterSubordinatesOfUser(User user)
        {
            // Binds the current date at the moment the filter is added; it is used for the given
            // user's secondary territory ranges.
            AddFilter(new Filter(SubordinatesSqlCondition,
                new DbIntParameter("usrId", user.UserInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
        }

        public void FilterAllExceptUser(User user)
        {
            // Uses only the user's internal id; nothing else on the User object is read.
            AddFilter(new Filter(AllExceptUserSqlCondition, new DbIntParameter("excludedUserId", user.UserInternalId)));
        }

        public void FilterPrimaryAndSecondaryUsersFromSubTerritories(Territory territory)
        {
            // The territory's id is bound as superId, which the fragment compares with the
            // TER_Super_ID of candidate children.
            AddFilter(new Filter(PrimaryAndSecondaryUsersFromSubTerritoriesSqlCondition,
                new DbIntParameter("superId", territory.TerritoryInternalId)));
        }

        public void FilterPrimaryAndSecondaryUsersFromTerritoryAndSubTerritories(Territory territory)
        {
            // Passes only the root territory id; the fragment itself expands it into the subtree
            // through TER_IDPath.
            AddFilter(new Filter(
                PrimaryAndSecondaryUsersFromTerritoryAndSubTerritoriesSqlCondition,
                new DbIntParameter(
                    "territoryId", territory.TerritoryInternalId)));
        }

        public void FilterAllUserWithFinalOrdersByCustomer(Customer customer)
        {
            // The converter turns each OrderStatus value into the string bound for the ORD_Status
            // comparisons.
            var orderStatusToDbValueConverter = new OrderStatusToDbValueConverter();

            AddFilter(new Filter(AllUserWithFinalOrdersSqlCondition,
                new DbStringParameter("orderIntType", "Order"),
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbStringParameter("ordStatusCreated",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Created)),
                new DbStringParameter("ordStatusCancelled",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Cancelled)),
                new DbStringParameter("ordStatusAccepted",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Accepted)),
                new DbStringParameter("ordStatusDelivered",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Delivered)),
                new DbStringParameter("ordStatusShipped",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Shipped))));
        }
    }
}
