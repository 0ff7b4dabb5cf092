/*
 * Represents a HierarchyNode row used as an assortment typology, identified by the pair of
 * hierarchy id and node id. The constructor stores both ids and then loads the node's name with a
 * single-row query. When no node matches, the object still exists and its Name stays null.
 * CompareAssortmentTypology treats two instances as the same when both ids match.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
    public class AssortmentTypology
    {
        private const string AssortmentTypologyStatement = @"
         select HierarchyNode.HIE_ID as HierarchyId,
                HierarchyNode.HIN_ID as HierarchyNodeId,
                HierarchyNode.HIN_Name as Name
           from HierarchyNode
          where HierarchyNode.HIE_ID = @hierarchyId
            and HierarchyNode.HIN_ID = @hierarchyNodeId";

        internal const int IntType = 12;

        /// <summary>
        /// Holds the HIN_ID of the node; together with HierarchyInternalId it forms the identity
        /// used in comparisons.
        /// </summary>
        public int AssortmentTypologyInternalId;
        internal int HierarchyInternalId;

        internal AssortmentTypology(int hierarchyInternalId, int assortmentTypologyInternalId)
        {
            HierarchyInternalId = hierarchyInternalId;
            AssortmentTypologyInternalId = assortmentTypologyInternalId;

            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentTypologyStatement
               , cacheCommand: true
               , parameters: new[] 
               { new DbIntParameter("hierarchyId", hierarchyInternalId)
               , new DbIntParameter("hierarchyNodeId", assortmentTypologyInternalId) }))
            {
                // Unlike a missing contract attachment, a missing node throws nothing and only
                // leaves Name unset.
                if (dataReaderRow != null)
                {
                    FillFieldsFromDataReader(dataReaderRow);
                }
            }
        }

        public string Name { get; internal set; }

        /// <summary>
        /// Name is not compared, and a null argument yields false.
        /// </summary>
        internal bool CompareAssortmentTypology(AssortmentTypology assortmentTypology)
        {
            bool compareAssortmentTypology = false;

            if (assortmentTypology != null)
            {
                compareAssortmentTypology = (HierarchyInternalId == assortmentTypology.HierarchyInternalId
                      && AssortmentTypologyInternalId == assortmentTypology.AssortmentTypologyInternalId);
            }

            return compareAssortmentTypology;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            this.Name = dataReaderRow.GetStringValue("Name");
        }
    }
}
