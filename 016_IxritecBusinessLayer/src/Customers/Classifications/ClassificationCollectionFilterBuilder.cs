/*
 * Builds filters for ClassificationCollection. Its one filter keeps the classifications that are
 * linked to a given sales team through ClassificationST.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class ClassificationCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Statement 

        /// <summary>
        /// Begins with and so it can be appended to the collection's other conditions. Because the
        /// link table is tested with in, a classification with several links to the team still
        /// appears only once.
        /// </summary>
        private const string OnlySalesTeamStatement = @"
         and Classification.CH_ID in (select ClassificationST.CH_Id 
                                      from ClassificationST
                                      where ClassificationST.ST_Id = @stId
                                      )";
        #endregion

        #region Filters

        public void FilterClassificationCollectionsAssignedToSalesTeam(SalesTeam salesTeam)
        {
            AddFilter(new Filter(OnlySalesTeamStatement,
                new DbIntParameter("@stId", salesTeam.SalesTeamInternalId)));
        }

        #endregion
    }
}
