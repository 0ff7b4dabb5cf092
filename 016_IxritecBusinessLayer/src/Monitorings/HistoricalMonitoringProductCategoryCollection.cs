/*
 * Lists the product categories that take part in one historical monitoring answer: only the top
 * categories, categories at every level, or the direct children of one category. The data source
 * left-joins the answer's temporary category rows for the answer GUID. A filter keeps a category
 * when an answered category or an available product has an id path that starts with this
 * category's path, so ancestors are kept too. Results sort by sequence number, with unnumbered
 * categories last, then by name. Each LoadItems override fetches a read-only storage proxy before
 * loading, and Load hands it to every category it builds.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalMonitoringProductCategoryCollection : BusinessObjectCollection<int, HistoricalMonitoringProductCategory>
   {
      /// <summary>
      /// The GuID test sits in the join condition, so categories without their own answer row still
      /// come back and can serve as ancestors of answered ones.
      /// </summary>
      private const string DataSourceStatement = @"
          ProdCat as ProdCatBase
            left outer join TemporaryMonitoringAnswerProductCategoryRows
              on ProdCatBase.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
             and TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId";

      private const string OnlyTopProductCategory = @"
         and ProdCatBase.PRC_Super_ID is null";

      private const string OnlyChildrensProductCategory = @"
         and ProdCatBase.PRC_Super_ID = @parentId";

      /// <summary>
      /// The prefix test (|| is SQL concatenation) matches the category itself and every category
      /// below it, through either the answer rows or the available products. The fragment begins
      /// with "and" so it can be appended to the base filter.
      /// </summary>
      private const string AllProductCategory = @"
         and (   exists (select 1
                           from TemporaryMonitoringAnswerProductCategoryRows
                              join ProdCat as MonitoringProdCat
                                 on MonitoringProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
                          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                            and MonitoringProdCat.PRC_IDPath like ProdCatBase.PRC_IDPath || '%')
              or exists (select 1
                           from TemporaryMonitoringAvailableProducts
                          where TemporaryMonitoringAvailableProducts.GuID = @guId
                            and TemporaryMonitoringAvailableProducts.CategoryIdPath like ProdCatBase.PRC_IDPath || '%')
             )";

      private readonly HistoricalMonitoringAnswer _monitoringAnswer;
      /// <summary>
      /// Replaced on every LoadItems call, so categories built later get the proxy from the latest
      /// load.
      /// </summary>
      private HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;

      /// <summary>
      /// With onlyRootBrands true, the default, only categories with no parent are listed. False
      /// lists matching categories at every level.
      /// </summary>
      internal HistoricalMonitoringProductCategoryCollection(HistoricalMonitoringAnswer monitoringAnswer, bool onlyRootBrands = true)
         : base("distinct PRC_ID",
                DataSourceStatement,
                AllProductCategory + (onlyRootBrands ? OnlyTopProductCategory : string.Empty),
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId))
      {
         _monitoringAnswer = monitoringAnswer;
         // coalesce turns a missing PRC_SeqNo into 2147483648, one above the largest 32-bit int,
         // so unnumbered categories sort after any numbered one. PRC_NAME then breaks ties.
         SetItemsOrder(new SortingDescription("coalesce(ProdCatBase.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCatBase.PRC_NAME", SortingDirection.Ascending));
      }

      /// <summary>
      /// Lists the direct children of the given category, keeping only those that pass the
      /// monitoring filter.
      /// </summary>
      internal HistoricalMonitoringProductCategoryCollection(HistoricalMonitoringAnswer monitoringAnswer, int parentProductCategoryInternalId)
         : base("distinct PRC_ID",
                DataSourceStatement,
                AllProductCategory + OnlyChildrensProductCategory,
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("parentId", parentProductCategoryInternalId))
      {
         _monitoringAnswer = monitoringAnswer;
         SetItemsOrder(new SortingDescription("coalesce(ProdCatBase.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCatBase.PRC_NAME", SortingDirection.Ascending));
      }

      public static HistoricalMonitoringProductCategory GetMonitoringProductCategory(HistoricalMonitoringAnswer monitoringAnswer, int productCategoryInternalId)
      {
         // Loads categories at every level, so a category at any depth can be found by id. Each
         // call builds and loads a new collection.
         var monitoringProductCategoryCollection = new HistoricalMonitoringProductCategoryCollection(monitoringAnswer, false);
         monitoringProductCategoryCollection.LoadItems();
         return monitoringProductCategoryCollection.GetMonitoringProductCategory(productCategoryInternalId);
      }

      public HistoricalMonitoringProductCategory GetMonitoringProductCategory(int productCategoryInternalId)
      {
         return GetObjectByInternalId(productCategoryInternalId);
      }

      public HistoricalMonitoringProductCategory GetMonitoringProductCategoryAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      public IEnumerable<int> LoadItems(MonitoringProductCategoryCollectionFilterBuilder filterBuilder)
      {
         // The proxy must be set before the base load, because the base load calls Load, which
         // passes it to each new category.
         _monitoringAnswerStorageProxy = _monitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();
         return base.LoadItems(filterBuilder);
      }

      public override IEnumerable<int> LoadItems()
      {
         _monitoringAnswerStorageProxy = _monitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();
         return base.LoadItems();
      }

      /// <summary>
      /// Called by the base collection for each loaded primary key.
      /// </summary>
      protected override HistoricalMonitoringProductCategory Load(int primaryKey)
      {
         return new HistoricalMonitoringProductCategory(primaryKey, _monitoringAnswer, _monitoringAnswerStorageProxy);
      }
   }
}
