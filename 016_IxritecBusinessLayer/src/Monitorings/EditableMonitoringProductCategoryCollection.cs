/*
 * Builds and loads the product categories shown for one editable monitoring answer: top-level
 * only, every level, or the direct children of one category. Each constructor configures the base
 * collection with a data source that left-joins the answer's temporary category rows by GUID. A
 * default condition keeps categories that already have such a row or whose path covers a product
 * passing the monitoring product filter for the answer's flags. Items are ordered by sequence
 * number, then name. Each loaded key becomes an EditableMonitoringProductCategory sharing the same
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{

  public class EditableMonitoringProductCategoryCollection : BusinessObjectCollection<int, EditableMonitoringProductCategory>
  {
    #region Constants

    private const string DataSourceStatement = @"
         ProdCat as ProdCatBase
            left outer join TemporaryMonitoringAnswerProductCategoryRows
              on ProdCatBase.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
             and TemporaryMonitoringAnswerProductCategoryRows.GuID = @temporaryAnswerId";

    private const string OnlyTopProductCategory = @"
         and ProdCatBase.PRC_Super_ID is null";

    private const string OnlyChildrensProductCategory = @"
         and ProdCatBase.PRC_Super_ID = @parentId";

    /// <summary>
    /// Keeps a category when the answer's temporary rows contain it. It also keeps one when a
    /// product from the substituted product query sits in a category whose path starts with this
    /// category's path. The || operator appends '%' to the path, so a base path P becomes the LIKE
    /// pattern P%. That pattern matches the category itself and every category whose path begins
    /// with P. The substituted text must provide a source named Product, since the join refers to
    /// Product.PRC_ID.
    /// </summary>
    private const string HasAnswerOrProductCategory = @"
         and (exists (select 1 
                      from TemporaryMonitoringAnswerProductCategoryRows
                      where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
                            and TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID = ProdCatBase.PRC_ID)
               or exists ( select 1 
                           from %PRODUCT_CONDITION% 
                                join ProdCat as ProductCategory
                                     on ProductCategory.PRC_ID = Product.PRC_ID
                                        and ProductCategory.PRC_IDPath like ProdCatBase.PRC_IDPath || '%')
             )";

    private const string ProductConditionMacro = @"%PRODUCT_CONDITION%";

    #endregion

    #region Fields

    /// <summary>
    /// Shared with every category created in Load. It also supplies the temporary id and the flags.
    /// </summary>
    private readonly EditableMonitoringAnswer _monitoringAnswer;

    #endregion

    #region Constructors

    /// <summary>
    /// With onlyRootBrands true (the default), PRC_Super_ID is null keeps only top-level
    /// categories; false keeps every level. distinct PRC_ID collapses the repeated rows the left
    /// join can produce when several temporary rows match one category.
    /// </summary>
    internal EditableMonitoringProductCategoryCollection(EditableMonitoringAnswer monitoringAnswer, bool onlyRootBrands = true)
      : base("distinct PRC_ID", @"
         ProdCat as ProdCatBase
            left outer join TemporaryMonitoringAnswerProductCategoryRows
              on ProdCatBase.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
             and TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId",
             onlyRootBrands ? @"
         and ProdCatBase.PRC_Super_ID is null" : string.Empty,
             new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId))
    {
      _monitoringAnswer = monitoringAnswer;

      // The product query is the repository's data source followed directly by its default
      // condition statement. The combined text lands after from inside the exists subquery. Its
      // parameters are registered together with the condition.
      MonitoringProductCollectionRepository monitoringProductCollectionRepository = new MonitoringProductCollectionRepository();
      string productConditionStatement = monitoringProductCollectionRepository.GetDataSource(_monitoringAnswer.Flags);

      IEnumerable<DbParameter> productConditionParameters;
      productConditionStatement += monitoringProductCollectionRepository.SetDefaultConditionStatement(
        _monitoringAnswer.Flags, out productConditionParameters, true);

      var condition = HasAnswerOrProductCategory.Replace(ProductConditionMacro, productConditionStatement);
      AddDefaultCondition(condition, productConditionParameters.ToArray());

      // 2147483648 is one more than int.MaxValue, so categories without a sequence number sort
      // after every numbered one. For sequence numbers 3, null and 1 the order is 1, 3, null;
      // equal values fall back to the name.
      SetItemsOrder(new SortingDescription("coalesce(ProdCatBase.PRC_SeqNo,2147483648)", SortingDirection.Ascending),
                    new SortingDescription("ProdCatBase.PRC_NAME", SortingDirection.Ascending));
    }

    internal EditableMonitoringProductCategoryCollection(EditableMonitoringAnswer monitoringAnswer, int parentProductCategoryInternalId)
      : base("distinct PRC_ID", @"
         ProdCat as ProdCatBase
            left outer join TemporaryMonitoringAnswerProductCategoryRows
              on ProdCatBase.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
             and TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId",
             @"
         and ProdCatBase.PRC_Super_ID = @parentId",
             new DbIntParameter("parentId", parentProductCategoryInternalId),
             new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId))
    {
      _monitoringAnswer = monitoringAnswer;

      MonitoringProductCollectionRepository monitoringProductCollectionRepository = new MonitoringProductCollectionRepository();
      string productConditionStatement = monitoringProductCollectionRepository.GetDataSource(_monitoringAnswer.Flags);

      IEnumerable<DbParameter> productConditionParameters;
      productConditionStatement += monitoringProductCollectionRepository.SetDefaultConditionStatement(
        _monitoringAnswer.Flags, out productConditionParameters, true);

      var condition = HasAnswerOrProductCategory.Replace(ProductConditionMacro, productConditionStatement);
      AddDefaultCondition(condition, productConditionParameters.ToArray());

      SetItemsOrder(new SortingDescription("coalesce(ProdCatBase.PRC_SeqNo,2147483648)", SortingDirection.Ascending),
                    new SortingDescription("ProdCatBase.PRC_NAME", SortingDirection.Ascending));
    }


    #endregion

    #region Static functions

    /// <summary>
    /// Passes false so categories of every level load and any id can be found, then returns the
    /// requested one. Each call builds and loads a new collection.
    /// </summary>
    public static EditableMonitoringProductCategory GetMonitoringProductCategory(EditableMonitoringAnswer monitoringAnswer, int productCategoryInternalId)
    {
      var monitoringProductCategoryCollection = new EditableMonitoringProductCategoryCollection(monitoringAnswer, false);
      monitoringProductCategoryCollection.LoadItems();
      return monitoringProductCategoryCollection.GetMonitoringProductCategory(productCategoryInternalId);
    }

    #endregion

    #region Public functions

    public EditableMonitoringProductCategory GetMonitoringProductCategory(int productCategoryInternalId) => GetObjectByInternalId(productCategoryInternalId);

    public EditableMonitoringProductCategory GetMonitoringProductCategoryAtIndex(int index) => GetObjectAtIndex(index);

    public IEnumerable<int> LoadItems(MonitoringProductCategoryCollectionFilterBuilder filterBuilder) => base.LoadItems(filterBuilder);

    public override IEnumerable<int> LoadItems() => base.LoadItems();

    #endregion

    #region Protected functions

    /// <summary>
    /// Creates each loaded category with this collection's answer.
    /// </summary>
    protected override EditableMonitoringProductCategory Load(int primaryKey) => new EditableMonitoringProductCategory(primaryKey, _monitoringAnswer);

    #endregion
  }
}
