/*
 * Builds extra SQL conditions that narrow a territory query to the territories tied to a given
 * user, sales team or customer. Each method binds ids from the object passed in as named
 * parameters and hands one fragment to the inherited AddFilter. Every fragment starts with "and",
 * so it extends a condition it is appended to. The territory hierarchy is read from TER_IDPATH: a
 * territory whose path begins with another territory's path lies under it. This is matched with
 * LIKE and the string concatenation operator ||.
 */
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Territories
{
  public class TerritoryCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
  {
    private const string OnlyPrimaryTerritoryStatement =
      @"
      and Territory.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                 from UserPrimaryTerritoriesView
                                where UserPrimaryTerritoriesView.USR_ID = @usr_id 
                         )";

    /// <summary>
    /// Matches every territory whose path starts with the path of one of the user's primary
    /// territories. A path is LIKE itself followed by '%', so the primary territories are included
    /// along with all their descendants.
    /// </summary>
    private const string OnlySubTerritoriesStatement =
      @"
      and Territory.TER_ID in (select Child.TER_ID
                                from UserPrimaryTerritoriesView as Parent 
                                  join Territory as Child 
                                       on Child.TER_IDPATH like Parent.TER_IDPATH || '%'    
                               where Parent.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                         from UserPrimaryTerritoriesView
                                                        where UserPrimaryTerritoriesView.USR_ID = @usr_id 
                                                      ))";

    /// <summary>
    /// A secondary assignment counts only while it is active on the current date. Coalesce turns a
    /// missing TUS_From or TUS_Till into the current date, so an open end always passes, and date()
    /// drops the time part on both sides. Territories that are also primary for the same user are
    /// left out, so this set does not overlap the primary filter.
    /// </summary>
    private const string OnlySecondaryTerritoryStatement =
      @"
      and Territory.TER_ID in (select TerritoryUserSecondary.TER_ID
                                 from TerritoryUserSecondary
                                where TerritoryUserSecondary.USR_ID = @usr_id 
                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
                                  and TerritoryUserSecondary.TER_ID not in (select UserPrimaryTerritoriesView.TER_ID
                                                                              from UserPrimaryTerritoriesView
                                                                             where UserPrimaryTerritoriesView.USR_ID = TerritoryUserSecondary.USR_ID
                                                                            )
                              )";

    /// <summary>
    /// Gathers the user's primary territories and the secondary ones active today. For each, it
    /// returns the direct super territory through TER_Super_ID, plus the territory itself and every
    /// descendant. The active window reads the database clock through date('now', 'localtime')
    /// rather than a bound parameter. Repeated parents from union all do not change the result of
    /// in.
    /// </summary>
    private const string OnlyPlayerTerritoriesStatement = @"
      and Territory.TER_ID in (select Child.TER_ID  
                                 from (   select Territory.TER_IDPath, Territory.TER_Super_ID  
                                            from UserPrimaryTerritoriesView  
                                            join Territory on Territory.TER_ID = UserPrimaryTerritoriesView.TER_ID  
                                           where UserPrimaryTerritoriesView.USR_ID = @usr_id  
                                           union all  
                                          select Territory.TER_IDPath, Territory.TER_Super_ID  
                                            from TerritoryUserSecondary  
                                            join Territory on Territory.TER_ID = TerritoryUserSecondary.TER_ID  
                                           where TerritoryUserSecondary.USR_ID = @usr_id  
                                             and (    TerritoryUserSecondary.TUS_From is null 
                                                   or TerritoryUserSecondary.TUS_From <= date('now', 'localtime'))  
                                             and (    TerritoryUserSecondary.TUS_Till is null
                                                   or TerritoryUserSecondary.TUS_Till >= date('now', 'localtime'))  
                                      ) as Parent  
                                 join Territory as Child  
                                   on Child.TER_ID = Parent.TER_Super_ID
                                   or Child.TER_IDPath like Parent.TER_IDPath || '%')";

    private const string OnlySalesTeamTerritoriesStatement = @"
      and Territory.ST_ID = @salesTeamId";

    /// <summary>
    /// The LIKE runs the other way from the sub-territory filter. A territory matches when its path
    /// is a prefix of a primary territory's path, which yields each primary territory and all its
    /// ancestors.
    /// </summary>
    private const string OnlyParentPrimaryTerritoryStatement =
      @"
      and Territory.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                 from UserPrimaryTerritoriesView                                                                                                                                          
                                      join Territory as UserPrimaryTerritoriesParents                                                                    
                                        on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                where UserPrimaryTerritoriesView.USR_ID = @usr_id)";

    /// <summary>
    /// Starts from the customer's territories in CusTerr and keeps only those that are a primary
    /// territory of the user or an ancestor of one. It then returns each kept territory together
    /// with all its ancestors.
    /// </summary>
    private const string OnlyParentCustomerTerritoryStatement =
      @"
      and Territory.TER_ID in (select CustomerTerritoryParents.TER_ID
                                 from CusTerr                                                                 
                                      join Territory as CustomerTerritory                                                                             
                                        on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                      join Territory as CustomerTerritoryParents                                                                    
                                        on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                where CusTerr.CUS_ID = @customerId
                                  and CusTerr.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                           from UserPrimaryTerritoriesView                                                                                                                                          
                                                               join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                 on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                          where UserPrimaryTerritoriesView.USR_ID = @usr_id))";

    public void FilterOnlyPrimaryTerritoryForUser(User user)
    {
      // The parameter name usr_id must match the @usr_id placeholder in the statement.
      this.AddFilter(new Filter(OnlyPrimaryTerritoryStatement, new DbIntParameter("usr_id", user.UserInternalId)));
    }

    public void FilterOnlySecondaryTerritoryForUser(User user)
    {
      // The current time comes from CurrentDateTime.Instance, and the statement truncates it to a
      // date before comparing.
      this.AddFilter(new Filter(OnlySecondaryTerritoryStatement, new DbIntParameter("usr_id", user.UserInternalId), new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
    }

    public void FilterOnlySubTerritoryForUser(User user)
    {
      this.AddFilter(new Filter(OnlySubTerritoriesStatement, new DbIntParameter("usr_id", user.UserInternalId)));
    }

    public void FilterOnlyTerritoriesForPlayer(User user)
    {
      // Only usr_id is bound. The date check inside the statement uses the database's local clock,
      // not CurrentDateTime.
      this.AddFilter(new Filter(OnlyPlayerTerritoriesStatement, new DbIntParameter("usr_id", user.UserInternalId)));
    }

    public void FilterOnlyTerritoriesForSalesTeam(SalesTeam salesTeam)
    {
      // This is plain equality on the team's internal id, so territories with another or a null
      // ST_ID drop out.
      this.AddFilter(new Filter(OnlySalesTeamTerritoriesStatement, new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId)));
    }

    internal void FilterOnlyParentPrimaryTerritoryForUser(User user)
    {
      // Yields the user's primary territories and their ancestors, going upward where
      // FilterOnlySubTerritoryForUser goes downward.
      this.AddFilter(new Filter(OnlyParentPrimaryTerritoryStatement, new DbIntParameter("usr_id", user.UserInternalId)));
    }

    internal void FilterOnlyParentTerritoryForUserAndCustomer(User user, Customer customer)
    {
      // Binds both the user and the customer id. The result is empty when none of the customer's
      // territories is a primary territory of the user or an ancestor of one.
      this.AddFilter(new Filter(OnlyParentCustomerTerritoryStatement, new DbIntParameter("usr_id", user.UserInternalId), new DbIntParameter("customerId", customer.CustomerInternalId)));
    }
  }
}
