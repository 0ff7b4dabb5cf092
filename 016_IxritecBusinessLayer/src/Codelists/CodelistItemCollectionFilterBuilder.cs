/*
 * Extends the generic filter builder with a condition that keeps only codelist items linked in
 * CodelistST to at least one of the given sales teams. The team ids are bound as parameters and
 * joined into an or-chain inside a single exists clause.
 */
namespace Ixritec.BusinessLayer.Codelists
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.SalesTeams;

   public class CodelistItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      private const string OnlyProductsForSalesTeamsStatement =
         @"
         and Exists (select 1 
                     from CodelistST 
                     where CodelistST.CL_ID = Codelist.CL_ID
                       and CodelistST.CL_KEY = Codelist.CL_KEY
                         and ({0}))";

      public void FilterCodelistItemForSalesTeams(params SalesTeam[] salesTeams)
      {
         // With no teams the method adds no filter, so the items stay unrestricted rather than
         // becoming empty.
         if (salesTeams.Length == 0)
         {
            return;
         }

         // The HashSet removes repeated teams, so each parameter name is used only once.
         var salesTeamsIds =
            new HashSet<int>(salesTeams.Select(x => x.SalesTeamInternalId)).ToArray();

         var parameters = new DbParameter[salesTeamsIds.Length];

         var condition = string.Empty;
         bool useFirstOperator = true;

         for (int i = 0; i < salesTeamsIds.Length; i++)
         {
            var salesTeamId = salesTeamsIds[i];
            if (useFirstOperator)
            {
               condition += @"CodelistST.ST_ID = @" + salesTeamId.ToString() + Environment.NewLine;
               useFirstOperator = false;
            }
            condition += @"or CodelistST.ST_ID = @" + salesTeamId.ToString() + Environment.NewLine;

            // Each team id is both the parameter name and its value, so team 7 is compared as @7.
            parameters[i] = new DbIntParameter(salesTeamId.ToString(), salesTeamId);
         }

         var conditionToAdd =
            string.Format(OnlyProductsForSalesTeamsStatement, condition);

         AddFilter(new Filter(conditionToAdd, parameters));
      }
   }
}
