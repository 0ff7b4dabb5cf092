/*
 * Lists nodes of a category hierarchy as a keyed collection of AssortmentProductCategory items.
 * Every constructor passes the base class the same key column (HIN_ID as HinId) and the same join,
 * with a condition built from one of AssortmentProductCategory's hierarchy conditions plus
 * filters. Every constructor orders items by sequence number and then by name. Sales-team
 * constructors leave _hierarchyInternalId null, and hierarchy-id constructors set it. Load checks
 * that field to build each item with the matching AssortmentProductCategory constructor, so items
 * resolve their hierarchy the same way the list did.
 */
namespace Ixritec.BusinessLayer.Products
{
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.SalesTeams;

    public class AssortmentProductCategoryCollection : BusinessObjectCollection<int, AssortmentProductCategory>
    {
        const string AssortmentProductCategoryCollectionStatement = @"
         Hierarchy 
              join HierarchyNode
                on HierarchyNode.HIE_ID = Hierarchy.HIE_ID";
        /// <summary>
        /// Keeps only top nodes, those without a parent.
        /// </summary>
        const string OnlyTopAssortmentProductCategory = @"
         and HierarchyNode.HIN_SuperID is null";
        const string OnlyChildrensAssortmentProductCategory = @"
         and HierarchyNode.HIN_SuperID = @parentId";
        /// <summary>
        /// Keeps only leaves: nodes that no other node in the same hierarchy names as its parent.
        /// </summary>
        const string OnlyBottomCondition = @"
         and not exists (select 1 
                           from HierarchyNode as ChildHierarchyNode
                          where ChildHierarchyNode.HIE_ID = Hierarchy.HIE_ID
                            and ChildHierarchyNode.HIN_SuperID = HierarchyNode.HIN_ID)";

        private readonly SalesTeam _salesTeam;
        private readonly int? _hierarchyInternalId;

        /// <summary>
        /// hierarchy limits the list to top nodes and onlyBottom limits it to leaves; with both
        /// true only childless top nodes remain, and with both false every node of the team's
        /// hierarchy is listed.
        /// </summary>
        public AssortmentProductCategoryCollection(SalesTeam salesTeam, bool hierarchy = true, bool onlyBottom = false)
            : base("HierarchyNode.HIN_ID as HinId",
                   AssortmentProductCategoryCollectionStatement,
				   AssortmentProductCategory.AssortmentProductCategoryDefaultConditionStatement +
                   (hierarchy ? OnlyTopAssortmentProductCategory : string.Empty) +
                   (onlyBottom ? OnlyBottomCondition : string.Empty),
                   new DbIntParameter("hierarchyIntType", AssortmentProductCategory.IntType),
                   new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId))
        {
            this._salesTeam = salesTeam;
            this._hierarchyInternalId = null;
            // A null HIN_SeqNo becomes 2147483648, one above the largest 32-bit int, so unnumbered
            // nodes sort after numbered ones; equal sequence numbers and unnumbered nodes fall
            // back to name order.
            this.SetItemsOrder(new SortingDescription("coalesce(HierarchyNode.HIN_SeqNo,2147483648)", SortingDirection.Ascending),
                               new SortingDescription("HierarchyNode.HIN_Name", SortingDirection.Ascending));
        }

        /// <summary>
        /// Lists the direct children of parentInternalId in the sales team's hierarchy;
        /// AssortmentProductCategory.Childrend uses this form.
        /// </summary>
        internal AssortmentProductCategoryCollection(SalesTeam salesTeam, int parentInternalId)
           : base("HierarchyNode.HIN_ID as HinId",
                  AssortmentProductCategoryCollectionStatement,
				  AssortmentProductCategory.AssortmentProductCategoryDefaultConditionStatement +
                  OnlyChildrensAssortmentProductCategory,
                  new DbIntParameter("hierarchyIntType", AssortmentProductCategory.IntType ),
                  new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                  new DbIntParameter("parentId", parentInternalId))
        {
            this._salesTeam = salesTeam;
            this._hierarchyInternalId = null;
            this.SetItemsOrder(new SortingDescription("coalesce(HierarchyNode.HIN_SeqNo,2147483648)", SortingDirection.Ascending),
                               new SortingDescription("HierarchyNode.HIN_Name", SortingDirection.Ascending));
        }


        /// <summary>
        /// Lists the top nodes of the given hierarchy.
        /// </summary>
        internal AssortmentProductCategoryCollection(int hierarchyInternalId)
            : base("HierarchyNode.HIN_ID as HinId",
                   AssortmentProductCategoryCollectionStatement,
                   AssortmentProductCategory.AssortmentProductCategoryConditionStatement +
                   OnlyTopAssortmentProductCategory,
				   new DbIntParameter("hierarchyId", hierarchyInternalId))
        {
            this._salesTeam = null;
            this._hierarchyInternalId = hierarchyInternalId;
            this.SetItemsOrder(new SortingDescription("coalesce(HierarchyNode.HIN_SeqNo,2147483648)", SortingDirection.Ascending),
                               new SortingDescription("HierarchyNode.HIN_Name", SortingDirection.Ascending));
        }

        /// <summary>
        /// Lists the direct children of parentInternalId within the given hierarchy.
        /// </summary>
        internal AssortmentProductCategoryCollection(int hierarchyInternalId, int parentInternalId)
           : base("HierarchyNode.HIN_ID as HinId",
                  AssortmentProductCategoryCollectionStatement,
				  AssortmentProductCategory.AssortmentProductCategoryConditionStatement +
                  OnlyChildrensAssortmentProductCategory,
				  new DbIntParameter("hierarchyId", hierarchyInternalId),
                  new DbIntParameter("parentId", parentInternalId))
        {
            this._salesTeam = null;
            this._hierarchyInternalId = hierarchyInternalId;
            this.SetItemsOrder(new SortingDescription("coalesce(HierarchyNode.HIN_SeqNo,2147483648)", SortingDirection.Ascending),
                               new SortingDescription("HierarchyNode.HIN_Name", SortingDirection.Ascending));
        }

        public AssortmentProductCategory GetAssortmentProductCategory(int assortmentProductCategoryInternalId) {
            return this.GetObjectByInternalId(assortmentProductCategoryInternalId);
        }

        public AssortmentProductCategory GetAssortmentProductCategoryAtIndex(int index) {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Gets a HinId key; a null _hierarchyInternalId means the list was built from a sales
        /// team, so the item resolves its hierarchy through that team again.
        /// </summary>
        protected override AssortmentProductCategory Load(int primaryKey)
        {
            if (!this._hierarchyInternalId.HasValue)
            {
                return new AssortmentProductCategory(this._salesTeam, primaryKey);
            }
            else
            {
                return new AssortmentProductCategory(this._hierarchyInternalId.Value, primaryKey);
            }
        }
    }
}
