/*
 * Restricts a product query to products linked through Prod2Hierarchy to a node of the given
 * hierarchy whose ID path starts with the given path, so a node also selects every node whose path
 * extends it. The constructor passes the base Filter an " and <key> in (subquery)" fragment with
 * its three parameters, so the fragment belongs after an existing where condition and the caller
 * names the key column. The product link and the node must both be valid on the current date, and
 * a null bound counts as open.
 */
namespace Ixritec.BusinessLayer.Products.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Represents the instance that allows to filter the products 
    /// by their hierarchy node.
    /// </summary>
    internal class BrandProductsFilter : Filter
    {
        private const string ProductsWhereBrandStatement = @"
         select Prod2Hierarchy.PRD_ID 
           from HierarchyNode as HierarchyNode 
                join Prod2Hierarchy
                  on Prod2Hierarchy.HIE_ID = HierarchyNode.HIE_ID 
                 and Prod2Hierarchy.HIN_ID = HierarchyNode.HIN_ID 
                 and (   date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) 
                      or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                 and (   date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) 
                      or Prod2Hierarchy.P2H_VALIDTILL is Null) 
         where HierarchyNode.HIE_ID = @brandHierarchyFilterHieId
           and (   date(HierarchyNode.HIN_VALIDFROM) <= date(@currentDateTimeBrand) 
                or HierarchyNode.HIN_VALIDFROM is Null)
           and (   date(HierarchyNode.HIN_VALIDTILL) >= date(@currentDateTimeBrand) 
                or HierarchyNode.HIN_VALIDTILL is Null)
           and HierarchyNode.HIN_IDPATH like (@brandHierarchyFilterHinIdPath || '%')";

        /// <summary>
        /// Creates new instance of BrandProductsFilter class.
        /// </summary>
        internal BrandProductsFilter(int hierarchyBrandId, string hierarchyNodePath, string primaryKeyField) : base(
            $@" and {primaryKeyField} in (
         select Prod2Hierarchy.PRD_ID 
           from HierarchyNode as HierarchyNode 
                join Prod2Hierarchy
                  on Prod2Hierarchy.HIE_ID = HierarchyNode.HIE_ID 
                 and Prod2Hierarchy.HIN_ID = HierarchyNode.HIN_ID 
                 and (   date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTimeBrand) 
                      or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                 and (   date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTimeBrand) 
                      or Prod2Hierarchy.P2H_VALIDTILL is Null) 
         where HierarchyNode.HIE_ID = @brandHierarchyFilterHieId
           and (   date(HierarchyNode.HIN_VALIDFROM) <= date(@currentDateTimeBrand) 
                or HierarchyNode.HIN_VALIDFROM is Null)
           and (   date(HierarchyNode.HIN_VALIDTILL) >= date(@currentDateTimeBrand) 
                or HierarchyNode.HIN_VALIDTILL is Null)
           and HierarchyNode.HIN_IDPATH like (@brandHierarchyFilterHinIdPath || '%'))",
            new DbDateParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()),
            new DbIntParameter("@brandHierarchyFilterHieId", hierarchyBrandId),
            new DbStringParameter("@brandHierarchyFilterHinIdPath", hierarchyNodePath, true))
        {
        }
    }
}
