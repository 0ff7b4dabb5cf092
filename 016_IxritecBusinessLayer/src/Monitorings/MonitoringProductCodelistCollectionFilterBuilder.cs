/*
 * Builds SQL filter fragments that narrow a codelist query, correlated on the Codelist alias of
 * the enclosing query, by monitoring answers for product classifications and by the contents of
 * TemporaryMonitoringAvailableProducts. Each fragment is passed to the inherited AddFilter. @guId
 * appears in every fragment but is bound by no method here, which binds only questionId and
 * codelistInternalId.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class MonitoringProductCodelistCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
  {
    private const string OnlyWhereProductIsAnsweredStatement = @"
      and exists (select 1
                    from Codelist as CodelistRow
                   where CodelistRow.CL_ID = Codelist.CL_ID
                     and CodelistRow.CL_Key = Codelist.CL_Key
                     and exists (select 1 
                                   from TemporaryMonitoringAnswerProductClassificationRows               
                                  where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                                    and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = Codelist.CL_ID
                                    and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key
                                    and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId
                                    and (TemporaryMonitoringAnswerProductClassificationRows.Answer is not null
                                         or TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer is not null)
                                )
                 )";

    private const string OnlyMonitoringProductsInMonitoringStatement = @"
      and exists (select 1
                    from TemporaryMonitoringAvailableProducts               
                   where TemporaryMonitoringAvailableProducts.GuID = @guId)";

    private const string OnlyProductListMonitoringProductsStatement = @"
      and exists (select 1
                    from TemporaryMonitoringAvailableProducts               
                   where TemporaryMonitoringAvailableProducts.GuID = @guId
                     and TemporaryMonitoringAvailableProducts.InProductList = 1)";

    private const string OnlyAdditionalAddedMonitoringProductsStatement = @"
      and exists (select 1
                    from TemporaryMonitoringAvailableProducts               
                   where TemporaryMonitoringAvailableProducts.GuID = @guId
                     and TemporaryMonitoringAvailableProducts.InProductList = 0)";

    private const string OnlyAdditionalNotAddedMonitoringProductsStatement = @"
      and not exists (select 1
                        from TemporaryMonitoringAvailableProducts               
                       where TemporaryMonitoringAvailableProducts.GuID = @guId)";

    private const string OnlyProductCodelistItemId = @"
      and (Codelist.CL_ID is @codelistInternalId)";

    /// <summary>
    /// Like the answered fragment, but for any question, and correlated directly on CL_ID and
    /// CL_Key without the CodelistRow layer.
    /// </summary>
    private const string OnlyAtLeastOneAnsweredStatement = @"
      and exists (select 1 
                    from TemporaryMonitoringAnswerProductClassificationRows               
                   where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                     and TemporaryMonitoringAnswerProductClassificationRows.codelistID = Codelist.CL_ID
                     and TemporaryMonitoringAnswerProductClassificationRows.codelistKey = Codelist.CL_Key
                     and (TemporaryMonitoringAnswerProductClassificationRows.Answer is not null
                          or TemporaryMonitoringAnswerProductClassificationRows.AutomaticAnswer is not null)
                                
                 )";
    #region Public methods

    /// <summary>
    /// Binds the category question's MonitoringCategoryQuestionInternalId as questionId. This
    /// fragment has no macro, so the parameter name is fixed.
    /// </summary>
    public void FilterMonitoringProductCodelistsWhereQuestionIsAnsweredInSubtree(MonitoringCategoryQuestion monitoringQuestion)
    {
      AddFilter(new Filter(OnlyWhereProductIsAnsweredStatement,
                           new DbIntParameter("questionId", monitoringQuestion.MonitoringCategoryQuestionInternalId)));
    }

    public void FilterMonitoringProductCodelistsWhereAtLeastOneQuestionIsAnsweredInSubtree()
    {
      AddFilter(new Filter(OnlyAtLeastOneAnsweredStatement));
    }

    public void FilterMonitoringProductsInMonitoring()
    {
      AddFilter(new Filter(OnlyMonitoringProductsInMonitoringStatement));
    }

    public void FilterProductListMonitoringProducts()
    {
      AddFilter(new Filter(OnlyProductListMonitoringProductsStatement));
    }

    /// <summary>
    /// Only Added and NotAdded add a filter; any other state value adds nothing.
    /// </summary>
    public void FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState state)
    {
      if(state == AdditionalMonitoringProductState.Added)
        AddFilter(new Filter(OnlyAdditionalAddedMonitoringProductsStatement));
      else if(state == AdditionalMonitoringProductState.NotAdded)
        AddFilter(new Filter(OnlyAdditionalNotAddedMonitoringProductsStatement));
    }

    /// <summary>
    /// The CodelistItemId is converted with an explicit int cast and bound as codelistInternalId,
    /// which OnlyProductCodelistItemId compares with CL_ID.
    /// </summary>
    public void FilterProductCodelist(CodelistItemId codelistItemId)
    {
      AddFilter(new Filter(OnlyProductCodelistItemId,
                           new DbIntParameter("codelistInternalId", (int) codelistItemId)));
    }

    #endregion
  }
}
