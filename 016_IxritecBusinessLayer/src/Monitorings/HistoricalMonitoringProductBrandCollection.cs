/*
 * Lists the brand hierarchy nodes that take part in one historical monitoring answer: only the
 * root brands, brands at every level, or the direct sub-brands of one brand. The query is built
 * from SQL fragments. A WITH clause limits hierarchy nodes to the brand hierarchy type. The data
 * source left-joins the answer's temporary rows for the answer GUID. A filter keeps a brand only
 * when an answered brand or an available product lies at or below it in the id path. Each
 * LoadItems override first fetches a read-only storage proxy from the answer, and Load passes it
 * to every brand built afterwards. Items are sorted by brand name.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalMonitoringProductBrandCollection : BusinessObjectCollection<int, HistoricalMonitoringProductBrand>
   {
      internal const string WithDataStatement = @"
         with BrandsHierarchyNode As (select HierarchyNode.HIE_ID as HIE_ID,
                                             HierarchyNode.HIN_ID as HIN_ID,                               
                                             HierarchyNode.HIN_IDPath as HIN_IDPath,                               
                                             HierarchyNode.HIN_SuperID as HIN_SuperID,                               
                                             HierarchyNode.HIN_Name as HIN_Name 
                                        from Hierarchy
                                            join HierarchyNode 
                                              on HierarchyNode.HIE_ID = Hierarchy.HIE_ID                                    
                                       where Hierarchy.HIE_IntType = @brandHierarchyType
                                      )";

      /// <summary>
      /// The GuID test sits in the join condition instead of the filter, so brands without their
      /// own answer row still come back, with null answer columns, and can serve as ancestors.
      /// </summary>
      internal const string DataSourceStatement = @"
         BrandsHierarchyNode as Brands
            left outer join TemporaryMonitoringAnswerProductBrandRows
              on Brands.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID
                 and Brands.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                 and TemporaryMonitoringAnswerProductBrandRows.GuID = @guId";

      /// <summary>
      /// A prefix match on the id path (|| is SQL string concatenation) keeps a brand when any
      /// answered brand or available product brand has a path that starts with this brand's path.
      /// This keeps the ancestors of answered brands as well as the brands themselves. The fragment
      /// begins with "and" so it can be appended to the base filter.
      /// </summary>
      internal const string OnlyBrandsInMonitoring = @"
         and (exists (select 1 
                     from TemporaryMonitoringAnswerProductBrandRows
                        join HierarchyNode as MonitoringProductBrand
                          on MonitoringProductBrand.HIN_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandID
                         and MonitoringProductBrand.HIE_ID = TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID
                     where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                        and MonitoringProductBrand.HIN_IDPath like Brands.HIN_IDPath || '%')
              or exists (select 1
                           from TemporaryMonitoringAvailableProducts
                          where TemporaryMonitoringAvailableProducts.GuID = @guId
                            and TemporaryMonitoringAvailableProducts.BrandIdPath like Brands.HIN_IDPath || '%')
             )";

      /// <summary>
      /// Root brands are the nodes with no parent.
      /// </summary>
      internal const string OnlyRootBrands = @" and Brands.HIN_SuperID is null";

      internal const string OnlyDirectSubBrands = @" and Brands.HIN_SuperID = @parentBrandId";

      private readonly HistoricalMonitoringAnswer _answer;
      /// <summary>
      /// Not readonly because each LoadItems call replaces it with a newly fetched proxy.
      /// </summary>
      private HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;

      /// <summary>
      /// With onlyRootBrands true, the default, the root-only condition is appended. False lists
      /// matching brands at every level.
      /// </summary>
      internal HistoricalMonitoringProductBrandCollection(HistoricalMonitoringAnswer monitoringAnswer, bool onlyRootBrands = true)
         : base("distinct HIN_ID",
                DataSourceStatement,
                OnlyBrandsInMonitoring + (onlyRootBrands ? OnlyRootBrands : string.Empty),
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbDateTimeParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()))
      {
         _answer = monitoringAnswer;
         SetWithStatement(WithDataStatement, new DbIntParameter("brandHierarchyType", ProductBrand.IntType));
         // Brands are returned in ascending order of HIN_Name.
         SetItemsOrder(new SortingDescription("Brands.HIN_Name", SortingDirection.Ascending));
      }

      /// <summary>
      /// Lists the direct sub-brands of the given brand, keeping only those that pass the
      /// monitoring filter.
      /// </summary>
      internal HistoricalMonitoringProductBrandCollection(HistoricalMonitoringAnswer monitoringAnswer, int productBrandInternalId)
         : base("distinct HIN_ID",
                DataSourceStatement,
                OnlyBrandsInMonitoring + OnlyDirectSubBrands,
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("parentBrandId", productBrandInternalId),
                new DbDateTimeParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get()))
      {
         _answer = monitoringAnswer;
         SetWithStatement(WithDataStatement, new DbIntParameter("brandHierarchyType", ProductBrand.IntType));
         SetItemsOrder(new SortingDescription("Brands.HIN_Name", SortingDirection.Ascending));
      }

      /// <summary>
      /// Loads brands at every level, so a brand at any depth of the answer can be looked up by id.
      /// Each call builds and loads a new collection.
      /// </summary>
      public static HistoricalMonitoringProductBrand GetMonitoringProductBrand(HistoricalMonitoringAnswer monitoringAnswer, int productBrandInternalId)
      {
         var monitoringProductBrandCollection = new HistoricalMonitoringProductBrandCollection(monitoringAnswer, false);
         monitoringProductBrandCollection.LoadItems();
         return monitoringProductBrandCollection.GetMonitoringProductBrand(productBrandInternalId);
      }

      public IEnumerable<int> LoadItems(MonitoringProductBrandCollectionFilterBuilder filterBuilder)
      {
         // The proxy must be set before the base load, because the base load calls Load, which
         // passes this proxy to each new brand.
         _monitoringAnswerStorageProxy = _answer.GetMonitoringReadOnlyAnswerStorageProxy();
         return base.LoadItems(filterBuilder); 
      }

      public override IEnumerable<int> LoadItems()
      {
         _monitoringAnswerStorageProxy = _answer.GetMonitoringReadOnlyAnswerStorageProxy();
         return base.LoadItems();
      }

      public HistoricalMonitoringProductBrand GetMonitoringProductBrand(int productBrandInternalId)
      {
         return GetObjectByInternalId(productBrandInternalId);
      }

      public HistoricalMonitoringProductBrand GetMonitoringProductBrandAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Called by the base collection for each loaded primary key, and gives the brand the proxy
      /// from the latest load.
      /// </summary>
      protected override HistoricalMonitoringProductBrand Load(int primaryKey)
      {
         return new HistoricalMonitoringProductBrand(primaryKey, _answer, _monitoringAnswerStorageProxy);
      }
   }
}
