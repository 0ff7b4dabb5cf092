/*
 * Builds and loads the brand nodes listed for one editable monitoring answer. Each constructor
 * sets up a query for the base collection in four parts. A common table expression narrows
 * hierarchy nodes to the brand hierarchy type. A data source left-joins the answer's temporary
 * brand rows by its GUID. A default condition keeps brands that already have such a row or pass
 * the repository's brand filter for the answer's flags. Results are ordered by name. Each loaded
 * key becomes an EditableMonitoringProductBrand bound to the same answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class EditableMonitoringProductBrandCollection : BusinessObjectCollection<int, EditableMonitoringProductBrand>
  {
    #region Constants

    /// <summary>
    /// Condition template appended to the query. A brand passes when the temporary rows for this
    /// answer's GUID hold a row for the same hierarchy and node. It also passes when the
    /// repository's filter text, substituted for the macro, holds. The placeholder must be replaced
    /// before use, because the raw token is not valid SQL.
    /// </summary>
    private const string OnlyBrandsInMonitoring = @"
         and (exists (select 1 
                     from TemporaryMonitoringAnswerProductBrandRows
                     where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                           and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = Brands.HIE_ID
                           and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = Brands.HIN_ID)
               or %BRAND_CONDITION%)";

    /// <summary>
    /// Token that both constructors replace with the repository's condition text.
    /// </summary>
    private const string BrandConditionMacro = @"%BRAND_CONDITION%";

    #endregion

    #region Fields

    /// <summary>
    /// Answer shared by every brand created in Load. Its temporary id and flags also shape the
    /// query.
    /// </summary>
    private readonly EditableMonitoringAnswer _answer;

    #endregion

    #region Constructors

    /// <summary>
    /// With onlyRootBrands true (the default), the extra condition HIN_SuperID is null keeps only
    /// top-level brands. False adds nothing, so brands at every level qualify. The select uses
    /// distinct HIN_ID because the left join on node, hierarchy and GUID can match several
    /// temporary rows for one brand.
    /// </summary>
    internal EditableMonitoringProductBrandCollection(EditableMonitoringAnswer monitoringAnswer, bool onlyRootBrands = true)
      : base("distinct HIN_ID", @"
         BrandsHierarchyNode as Brands
            left outer join TemporaryMonitoringAnswerProductBrandRows
              on Brands.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID
                 and Brands.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                 and TemporaryMonitoringAnswerProductBrandRows.GuID = @guId",
             onlyRootBrands ? " and Brands.HIN_SuperID is null" : string.Empty,
             new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
             new DbDateTimeParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()))
    {
      _answer = monitoringAnswer;

      // Defines BrandsHierarchyNode, which the data source aliases as Brands. It holds only nodes
      // of hierarchies whose HIE_IntType equals ProductBrand.IntType, so nodes of other
      // hierarchies never enter the query.
      SetWithStatement(
        @"
         with BrandsHierarchyNode As (select HierarchyNode.HIE_ID as HIE_ID,
                                             HierarchyNode.HIN_ID as HIN_ID,                               
                                             HierarchyNode.HIN_IDPath as HIN_IDPath,                               
                                             HierarchyNode.HIN_SuperID as HIN_SuperID,                               
                                             HierarchyNode.HIN_Name as HIN_Name 
                                        from Hierarchy
                                            join HierarchyNode 
                                              on HierarchyNode.HIE_ID = Hierarchy.HIE_ID                                    
                                       where Hierarchy.HIE_IntType = @brandHierarchyType
                                      )",
        new DbIntParameter("brandHierarchyType", Products.ProductBrand.IntType));


      var monitoringProductBrandRepository = new MonitoringProductBrandRepository();

      List<DbParameter> filterBrandParameters;

      // The repository returns a fragment written against the alias Brands and fills
      // filterBrandParameters with the parameters it needs. Both are registered together in
      // AddDefaultCondition.
      string filterBrandConditionStatement = monitoringProductBrandRepository.GetBrandsWithPotentialMonitoringProductsConditionStatementWithParameters(
        _answer.Flags, out filterBrandParameters, "Brands");

      var condition = OnlyBrandsInMonitoring.Replace(BrandConditionMacro, filterBrandConditionStatement);
      AddDefaultCondition(condition, filterBrandParameters.ToArray());

      // Brands are listed alphabetically by node name.
      SetItemsOrder(new SortingDescription("Brands.HIN_Name", SortingDirection.Ascending));
    }

    internal EditableMonitoringProductBrandCollection(EditableMonitoringAnswer monitoringAnswer, int productBrandInternalId)
      : base("distinct HIN_ID", @"
         BrandsHierarchyNode as Brands
            left outer join TemporaryMonitoringAnswerProductBrandRows
              on Brands.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID
                 and Brands.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                 and TemporaryMonitoringAnswerProductBrandRows.GuID = @guId",
             " and Brands.HIN_SuperID = @parentBrandId",
             new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
             new DbIntParameter("parentBrandId", productBrandInternalId),
             new DbDateTimeParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()))
    {
      _answer = monitoringAnswer;

      SetWithStatement(
        @"
         with BrandsHierarchyNode As (select HierarchyNode.HIE_ID as HIE_ID,
                                             HierarchyNode.HIN_ID as HIN_ID,                               
                                             HierarchyNode.HIN_IDPath as HIN_IDPath,                               
                                             HierarchyNode.HIN_SuperID as HIN_SuperID,                               
                                             HierarchyNode.HIN_Name as HIN_Name 
                                        from Hierarchy
                                            join HierarchyNode 
                                              on HierarchyNode.HIE_ID = Hierarchy.HIE_ID                                    
                                       where Hierarchy.HIE_IntType = @brandHierarchyType
                                      )",
        new DbIntParameter("brandHierarchyType", Products.ProductBrand.IntType));

      var monitoringProductBrandRepository = new MonitoringProductBrandRepository();

      List<DbParameter> filterBrandParameters;

      string filterBrandConditionStatement = monitoringProductBrandRepository.GetBrandsWithPotentialMonitoringProductsConditionStatementWithParameters(
        _answer.Flags, out filterBrandParameters, "Brands");

      var condition = OnlyBrandsInMonitoring.Replace(BrandConditionMacro, filterBrandConditionStatement);
      AddDefaultCondition(condition, filterBrandParameters.ToArray());

      SetItemsOrder(new SortingDescription("Brands.HIN_Name", SortingDirection.Ascending));
    }

    #endregion

    #region Static functions

    /// <summary>
    /// Passes false for onlyRootBrands so a brand at any level can be found, then returns the one
    /// with the given id. Each call builds and loads a new collection.
    /// </summary>
    public static EditableMonitoringProductBrand GetMonitoringProductBrand(EditableMonitoringAnswer monitoringAnswer, int productBrandInternalId)
    {
      var monitoringProductBrandCollection = new EditableMonitoringProductBrandCollection(monitoringAnswer, false);
      monitoringProductBrandCollection.LoadItems();
      return monitoringProductBrandCollection.GetMonitoringProductBrand(productBrandInternalId);
    }

    #endregion
    
    #region Public functions

    public IEnumerable<int> LoadItems(MonitoringProductBrandCollectionFilterBuilder filterBuilder) => base.LoadItems(filterBuilder);

    public override IEnumerable<int> LoadItems() => base.LoadItems();

    public EditableMonitoringProductBrand GetMonitoringProductBrand(int productBrandInternalId) => GetObjectByInternalId(productBrandInternalId);

    public EditableMonitoringProductBrand GetMonitoringProductBrandAtIndex(int index) => GetObjectAtIndex(index);

    #endregion

    /// <summary>
    /// Creates each loaded brand with this collection's answer, so all of them work against the
    /// same answer.
    /// </summary>
    protected override EditableMonitoringProductBrand Load(int primaryKey) => new EditableMonitoringProductBrand(primaryKey, _answer);
  }
}
