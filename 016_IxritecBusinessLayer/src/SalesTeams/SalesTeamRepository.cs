/*
 * Finds a user's default sales team, the linked team with the lowest UST_SEQNO with ties going to
 * the lowest ST_ID, and wraps it in a SalesTeam object.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.SalesTeams
{
      internal class SalesTeamRepository
      {
            /// <summary>
            /// Example: links (seq 1, team 9) and (seq 1, team 3) yield team 3.
            /// </summary>
            public const string DefaultSalesTeamIdSqlStatement = @"
      select SalesTeam.ST_ID 
      from User_tabST 
           join SalesTeam 
             on User_tabST.ST_ID = SalesTeam.ST_ID 
      where User_tabST.USR_ID = @usr_id 
      order by UST_SEQNO asc, SalesTeam.ST_ID asc limit 1";

            internal SalesTeam GetDefaultSalesTeam(User user)
            {
                  var salesTeamId = DatabaseContext.Current.Database.ExecuteScalar<int>(DefaultSalesTeamIdSqlStatement, false,
                          new DbIntParameter("usr_id", user.UserInternalId));

                  return new SalesTeam(salesTeamId);
            }
      }
}
