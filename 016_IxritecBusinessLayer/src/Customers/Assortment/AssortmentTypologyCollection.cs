/*
 * Lists the child nodes of one parent node within one hierarchy as assortment typologies keyed by
 * HIN_ID. The base BusinessObjectCollection receives the HierarchyNode source, the key column and
 * a condition that limits rows to the given hierarchy and parent. Items are then fetched by key or
 * by position, and Load builds each one for a key.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
    public class AssortmentTypologyCollection : BusinessObjectCollection<int, AssortmentTypology>
    {
        private const string HierarchyStatement = @"
         and HierarchyNode.HIE_ID = @hierarchyId";

        private const string AssortmentBannerStatement = @"
         and HierarchyNode.HIN_SuperID = @parentInternalId";
        private readonly int _hierarchyId;

        /// <summary>
        /// The condition and its parameters fix both the hierarchy and the parent for the
        /// collection's whole life.
        /// </summary>
        internal AssortmentTypologyCollection(int hierarchyId, int parentInternalId) : 
           base(primaryKeyFieldName: "HierarchyNode.HIN_ID as HinId"
             , dataSource: "HierarchyNode"
             , defaultConditionStatement: $@"
         and HierarchyNode.HIE_ID = @hierarchyId
         and HierarchyNode.HIN_SuperID = @parentInternalId"
             , defaultConditionParameters: new [] 
            { new DbIntParameter("hierarchyId", hierarchyId)
            , new DbIntParameter("parentInternalId", parentInternalId) })
        {
            // Kept because Load receives only the node key, and AssortmentTypology needs the
            // hierarchy id as well.
            _hierarchyId = hierarchyId;
        }

        public AssortmentTypology GetAssortmentTypology(int assortmentTypologyInternalId)
        {
            return GetObjectByInternalId(assortmentTypologyInternalId);
        }

        public AssortmentTypology GetAssortmentTypologyAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override AssortmentTypology Load(int primaryKey)
        {
            // Each call runs the AssortmentTypology constructor, which performs its own single-row
            // name query.
            return new AssortmentTypology(_hierarchyId, primaryKey);
        }
    }
}
