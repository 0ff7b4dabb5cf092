/*
 * Builds SQL filter fragments that narrow a product-category query to categories whose subtree
 * meets a monitoring condition, and passes each one to the inherited AddFilter. Every fragment
 * starts with "and" and correlates on ProdCatBase.PRC_ID. That alias is not defined inside any
 * fragment, so the enclosing query must supply it, along with @guId, which no method here binds. A
 * subtree is found by prefix-matching PRC_IDPath, then joined to category-level answer rows or to
 * products and their answer or availability rows, all keyed by @guId. Methods that take a question
 * substitute placeholder macros into the text before adding the filter with its question
 * parameter.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
  /// <summary>
  /// Each public method makes at most one AddFilter call. Every fragment begins with "and", so
  /// fragments from several calls read as further conditions on the same query.
  /// </summary>
  public class MonitoringProductCategoryCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
  {
    private const string OnlyAnswredStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                           on TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                          and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = SubProdCat.PRC_ID
                          and coalesce(TmpMonitoringAnswerProductCategoryRows.Answer, TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer) is not null
                          and TmpMonitoringAnswerProductCategoryRows.QuestionID = @questionId" + PrefixMonitoringAnswerParameters + @"
                   where ProdCat.PRC_ID = ProdCatBase.PRC_ID)";

    /// <summary>
    /// Negation of OnlyAnswredStatement. A category passes only when no category in its subtree has
    /// a non-null Answer or AutomaticAnswer for the question, so a subtree with no answer rows at
    /// all also passes.
    /// </summary>
    private const string OnlyNotAnswredStatement = @"
      and not exists (select 1
                        from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                           on TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                          and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = SubProdCat.PRC_ID
                          and coalesce(TmpMonitoringAnswerProductCategoryRows.Answer, TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer) is not null
                          and TmpMonitoringAnswerProductCategoryRows.QuestionID = @questionId" + PrefixMonitoringAnswerParameters + @"
                       where ProdCat.PRC_ID = ProdCatBase.PRC_ID)";

    /// <summary>
    /// Works on products instead of category rows. A category is kept when any product filed under
    /// a category of its subtree has a TemporaryMonitoringAnswerRows row for the question with
    /// Answer or AutomaticAnswer set.
    /// </summary>
    private const string OnlyProductAnswredStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAnswerRows               
                                       where TemporaryMonitoringAnswerRows.GuID = @guId
                                         and TemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAnswerRows.QuestionID = @questionId" + PrefixMonitoringAnswerParameters + @"
                                         and (   TemporaryMonitoringAnswerRows.Answer is not null
                                              or TemporaryMonitoringAnswerRows.AutomaticAnswer is not null))
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// Negation of the product answer fragment. A category whose subtree holds no products also
    /// passes, since the not exists then finds nothing.
    /// </summary>
    private const string OnlyNotProductAnswredStatement = @"
      and not exists (select 1
                        from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAnswerRows               
                                       where TemporaryMonitoringAnswerRows.GuID = @guId
                                         and TemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAnswerRows.QuestionID = @questionId" + PrefixMonitoringAnswerParameters + @"
                                         and (   TemporaryMonitoringAnswerRows.Answer is not null
                                              or TemporaryMonitoringAnswerRows.AutomaticAnswer is not null))
                       where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// Keeps a category when some category of its subtree has an answer row for the question with
    /// both TargetDescription and TargetValue set. %MACROTARGETEXCEPTION% is replaced either by one
    /// of the exception comparisons below or by an empty string, which leaves the presence of a
    /// target as the only test. The raw placeholder is not valid SQL, so it has to be replaced
    /// before execution.
    /// </summary>
    private const string OnlyProductCategoriesWithTargetStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                           on TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                          and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = SubProdCat.PRC_ID
                          and TmpMonitoringAnswerProductCategoryRows.QuestionID = @questionIdWithTarget" + PrefixMonitoringAnswerParameters + @"
                          and TmpMonitoringAnswerProductCategoryRows.TargetDescription is not null      
                          and TmpMonitoringAnswerProductCategoryRows.TargetValue is not null " + MacroTargetException + @" 
                   where ProdCat.PRC_ID = ProdCatBase.PRC_ID)";

    /// <summary>
    /// Distribution exception: the target exceeds the automatic answer read as a number, and a
    /// manual Answer is ignored. With TargetValue 10 and AutomaticAnswer "7", 10 &gt; 7, so the row
    /// counts.
    /// </summary>
    private const string OnlyProductCategoriesWithDistributionTargetExceptionStatement = @"
         and TmpMonitoringAnswerProductCategoryRows.TargetValue > cast(TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)";

    /// <summary>
    /// Share-of-shelf exception: the manual Answer takes precedence, and AutomaticAnswer is used
    /// only when Answer is null. With Answer "12", AutomaticAnswer "7" and target 10, the test 10
    /// &gt; 12 fails and the row does not count.
    /// </summary>
    private const string OnlyProductCategoriesWithShareOfShelfTargetExceptionStatement = @"
         and TmpMonitoringAnswerProductCategoryRows.TargetValue > cast(coalesce(TmpMonitoringAnswerProductCategoryRows.Answer, TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer) as numeric)";

    /// <summary>
    /// Out-of-stock exception reverses the comparison: a row counts when the automatic answer is
    /// above the target. With target 10 and AutomaticAnswer "7" it does not count.
    /// </summary>
    private const string OnlyProductCategoriesWithOutOfStockTargetExceptionStatement = @"
         and TmpMonitoringAnswerProductCategoryRows.TargetValue < cast(TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)";

    /// <summary>
    /// Works on product answer rows and, unlike the category target fragment, is a not exists. A
    /// category is kept only when no product in its subtree has a row for the question with both
    /// target fields set and, if filled in, the exception condition true. There is no
    /// %MACROQUESTIONTYPE% here, so the parameter keeps the plain name questionIdWithTarget.
    /// </summary>
    private const string OnlyProductCategoriesWithFacingsTargetStatement = @"
      and not exists (select 1
                        from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAnswerRows               
                                       where TemporaryMonitoringAnswerRows.GuID = @guId
                                         and TemporaryMonitoringAnswerRows.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAnswerRows.QuestionID = @questionIdWithTarget
                                         and TemporaryMonitoringAnswerRows.TargetDescription is not null 
                                         and TemporaryMonitoringAnswerRows.TargetValue is not null " + MacroTargetException + @")
                       where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// Refers to TemporaryMonitoringAnswerRows, the table of the facings fragment it is spliced
    /// into. The answer, manual first, is cast to integer, and a row counts when that answer is
    /// above the target.
    /// </summary>
    private const string OnlyProductCategoriesWithFacingsTargetExceptionStatement = @"
         and TemporaryMonitoringAnswerRows.TargetValue < cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as integer)";

    private const string PrefixMonitoringAnswerParameters = "%MACROQUESTIONTYPE%";

    /// <summary>
    /// Marks the spot in the target fragments where an exception comparison, or nothing, is spliced
    /// in.
    /// </summary>
    private const string MacroTargetException = "%MACROTARGETEXCEPTION%";

    private const string OnlyMonitoringProductsInMonitoringStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAvailableProducts               
                                       where TemporaryMonitoringAvailableProducts.GuID = @guId
                                         and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID)
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// Same as the fragment above, but limited to available-product rows with InitializedProduct =
    /// 1.
    /// </summary>
    private const string OnlyInitialMonitoringProductsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAvailableProducts               
                                       where TemporaryMonitoringAvailableProducts.GuID = @guId
                                         and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAvailableProducts.InitializedProduct = 1)
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// Same again, but limited to available-product rows with InProductList = 1.
    /// </summary>
    private const string OnlyProductListMonitoringProductsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAvailableProducts               
                                       where TemporaryMonitoringAvailableProducts.GuID = @guId
                                         and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAvailableProducts.InProductList = 1)
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    private const string OnlyAdditionalMonitoringProductsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and ((Exists (select 1
                                          from TemporaryMonitoringAvailableProducts               
                                         where TemporaryMonitoringAvailableProducts.GuID = @guId
                                           and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
                                           and TemporaryMonitoringAvailableProducts.InProductList = 0))
                              or
                               (not Exists (select 1
                                              from TemporaryMonitoringAvailableProducts               
                                             where TemporaryMonitoringAvailableProducts.GuID = @guId
                                               and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID))
                              )
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    /// <summary>
    /// The first branch of the combined additional fragment only: products listed with
    /// InProductList = 0.
    /// </summary>
    private const string OnlyAdditionalAddedMonitoringProductsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and Exists (select 1
                                        from TemporaryMonitoringAvailableProducts               
                                       where TemporaryMonitoringAvailableProducts.GuID = @guId
                                         and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID
                                         and TemporaryMonitoringAvailableProducts.InProductList = 0)
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    private const string OnlyAdditionalNotAddedMonitoringProductsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join Product 
                           on Product.PRC_ID = SubProdCat.PRC_ID
                          and not Exists (select 1
                                            from TemporaryMonitoringAvailableProducts               
                                           where TemporaryMonitoringAvailableProducts.GuID = @guId
                                             and TemporaryMonitoringAvailableProducts.ProductID = Product.PRD_ID)
                   where ProdCat.PRC_ID =  ProdCatBase.PRC_ID)";

    private const string OnlyAtLeastOneAnsweredStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                         join TemporaryMonitoringAnswerProductCategoryRows as TmpMonitoringAnswerProductCategoryRows
                           on TmpMonitoringAnswerProductCategoryRows.GuID = @guId
                          and TmpMonitoringAnswerProductCategoryRows.ProductCategoryID = SubProdCat.PRC_ID
                          and coalesce(TmpMonitoringAnswerProductCategoryRows.Answer, TmpMonitoringAnswerProductCategoryRows.AutomaticAnswer) is not null
                   where ProdCat.PRC_ID = ProdCatBase.PRC_ID)";

    #region Public methods

    /// <summary>
    /// Tests product-level answers in the subtree, and isAnswered picks the exists or the not
    /// exists fragment. The same DataType text fills the macro and suffixes the bound parameter
    /// name, so the name in the SQL and the parameter stay equal.
    /// </summary>
    public void FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(bool isAnswered, MonitoringQuestion monitoringQuestion)
    {
      string dataType = monitoringQuestion.DataType.ToString();
      if(isAnswered)
      {
        string statement = OnlyProductAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringQuestion.MonitoringQuestionInternalId)));
      }
      else
      {
        string statement = OnlyNotProductAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringQuestion.MonitoringQuestionInternalId)));
      }
    }

    /// <summary>
    /// Same pattern as above, but tests category-level answer rows instead of product answers.
    /// </summary>
    public void FilterMonitoringProductCategoriesWhereAnswerOnCategoryOfSubtreeIs(bool isAnswered, MonitoringQuestion monitoringQuestion)
    {
      string dataType = monitoringQuestion.DataType.ToString();
      if(isAnswered)
      {
        string statement = OnlyAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringQuestion.MonitoringQuestionInternalId)));
      }
      else
      {
        string statement = OnlyNotAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringQuestion.MonitoringQuestionInternalId)));
      }
    }

    /// <summary>
    /// Overload for share-of-shelf category questions. It uses the category-level fragments like
    /// the method above, but binds MonitoringCategoryQuestionInternalId instead of
    /// MonitoringQuestionInternalId.
    /// </summary>
    public void FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(bool isAnswered, ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion)
    {
      string dataType = monitoringCategoryQuestion.DataType.ToString();
      if(isAnswered)
      {
        string statement = OnlyAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId)));
      }
      else
      {
        string statement = OnlyNotAnswredStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
        AddFilter(new Filter(statement,
                             new DbIntParameter("questionId" + dataType, monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId)));
      }
    }

    public void FilterMonitoringProductCategoriesWhereAtLeastOneQuestionIsAnsweredInSubtree()
    {
      AddFilter(new Filter(OnlyAtLeastOneAnsweredStatement));
    }

    /// <summary>
    /// Two substitutions happen before AddFilter, because the fragment is passed as finished text.
    /// First the data type fills the question macro. Then the exception macro becomes the
    /// share-of-shelf comparison when onlyWithException is true, or is removed otherwise.
    /// </summary>
    public void FilterProductCategoriesWithTargetOfSubtreeIs(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion, bool onlyWithException)
    {
      string dataType = monitoringCategoryQuestion.DataType.ToString();
      string statement = OnlyProductCategoriesWithTargetStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
      statement = statement.Replace(MacroTargetException,
                                    onlyWithException ? OnlyProductCategoriesWithShareOfShelfTargetExceptionStatement : string.Empty);
      
      AddFilter(new Filter(statement,
                           new DbIntParameter("questionIdWithTarget" + dataType, monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId)));
    }

    /// <summary>
    /// Out-of-stock variant of the same two-step substitution, binding
    /// MonitoringQuestionInternalId.
    /// </summary>
    public void FilterProductCategoriesWithTargetOfSubtreeIs(OutOfStockMonitoringQuestion question, bool onlyWithException)
    {
      string dataType = question.DataType.ToString();
      string statement = OnlyProductCategoriesWithTargetStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
      statement = statement.Replace(MacroTargetException,
                                    onlyWithException ? OnlyProductCategoriesWithOutOfStockTargetExceptionStatement : string.Empty);
      
      AddFilter(new Filter(statement,
                           new DbIntParameter("questionIdWithTarget" + dataType, question.MonitoringQuestionInternalId)));
    }

    /// <summary>
    /// Distribution variant, which differs from the out-of-stock one only in the comparison spliced
    /// in.
    /// </summary>
    public void FilterProductCategoriesWithTargetOfSubtreeIs(DistributionMonitoringQuestion question, bool onlyWithException)
    {
      string dataType = question.DataType.ToString();
      string statement = OnlyProductCategoriesWithTargetStatement.Replace(PrefixMonitoringAnswerParameters, dataType);
      statement = statement.Replace(MacroTargetException,
                                    onlyWithException ? OnlyProductCategoriesWithDistributionTargetExceptionStatement : string.Empty);
      
      AddFilter(new Filter(statement,
                           new DbIntParameter("questionIdWithTarget" + dataType, question.MonitoringQuestionInternalId)));
    }

    /// <summary>
    /// The facings fragment holds only the exception macro, so no data type is read and the
    /// parameter name has no suffix.
    /// </summary>
    public void FilterProductCategoriesWithTargetOfSubtreeIs(FacingsMonitoringQuestion question, bool onlyWithException)
    {
      string statement = OnlyProductCategoriesWithFacingsTargetStatement.Replace(MacroTargetException,
                         onlyWithException ? OnlyProductCategoriesWithFacingsTargetExceptionStatement : string.Empty);
      AddFilter(new Filter(statement,
                           new DbIntParameter("questionIdWithTarget", question.MonitoringQuestionInternalId)));
    }

    public void FilterMonitoringProductsInMonitoring()
    {
      AddFilter(new Filter(OnlyMonitoringProductsInMonitoringStatement));
    }

    public void FilterInitialMonitoringProducts()
    {
      AddFilter(new Filter(OnlyInitialMonitoringProductsStatement));
    }

    public void FilterProductListMonitoringProducts()
    {
      AddFilter(new Filter(OnlyProductListMonitoringProductsStatement));
    }

    public void FilterAdditionalMonitoringProducts()
    {
      AddFilter(new Filter(OnlyAdditionalMonitoringProductsStatement));
    }

    /// <summary>
    /// Added and NotAdded each select one branch of the combined additional fragment. Any other
    /// state value makes no AddFilter call.
    /// </summary>
    public void FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState state)
    {
      if(state == AdditionalMonitoringProductState.Added)
        AddFilter(new Filter(OnlyAdditionalAddedMonitoringProductsStatement));
      else if(state == AdditionalMonitoringProductState.NotAdded)
        AddFilter(new Filter(OnlyAdditionalNotAddedMonitoringProductsStatement));
    }
    #endregion
  }
}
