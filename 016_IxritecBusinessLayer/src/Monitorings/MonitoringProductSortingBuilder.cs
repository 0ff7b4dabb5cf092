/*
 * Collects ORDER BY terms for a monitoring product query and derives from them the SQL the query
 * needs to evaluate those terms. Callers first invoke the AddSorting methods: each appends a
 * SortingDescription, and static product-info columns also record their column type and any
 * gen-info definition id. GetWithStatement, GetSortingJoinStatement and GetDbParameters then read
 * that accumulated state to produce a common table expression, left outer joins and parameters.
 * They should run only after every sorting has been added, because a later Add call can require a
 * join that was not emitted. The join texts use named parameters such as @customerIdForSorting,
 * whose values are bound outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.StaticColumns;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings
{
  /// <summary>
  /// A single-use builder: its state only grows, and nothing is removed or reset after it is added.
  /// </summary>
  public class MonitoringProductSortingBuilder
  {
    /// <summary>
    /// A left outer join keeps products that have no listing row for this customer and sales team.
    /// Their ListedProducts columns are null, and the coalesce in the sequence-number sorting turns
    /// that null into a high value.
    /// </summary>
    private const string ListedProductsJoinStatement = @"
          left outer join ListedProducts
                  on ListedProducts.ProductId =  Product.PRD_ID
                  and ListedProducts.CustomerId = @customerIdForSorting
                  and ListedProducts.SalesTeamId = @salesTeamIdForSorting";

    /// <summary>
    /// Matches assortment rows from the temporary table by product, customer and sales team,
    /// leaving non-matching products with null assortment columns.
    /// </summary>
    private const string AssortmentProductRowJoinStatement = @"
          left outer join TemporaryAssortmentProductRow
                  on TemporaryAssortmentProductRow.ProductId =  Product.PRD_ID
                  and TemporaryAssortmentProductRow.CustomerId = @customerIdForSorting
                  and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamIdForSorting";

    /// <summary>
    /// GetSortingJoinStatement fills this table through InsertMinimumMustListProducts before it
    /// emits this join.
    /// </summary>
    private const string MinimumMustListProductsJoinStatement = @"
          left outer join MinimumMustListProductsInternal
                  on MinimumMustListProductsInternal.ProductId =  Product.PRD_ID
                  and MinimumMustListProductsInternal.CustomerId = @customerIdForSorting
                  and MinimumMustListProductsInternal.SalesTeamId = @salesTeamIdForSorting";


    /// <summary>
    /// Filters only by customer, with no sales-team condition, unlike the listing and assortment
    /// joins.
    /// </summary>
    private const string CustomerProductCodeJoinStatement = @"                              
          left outer join CustomerProductCode       
                  on CustomerProductCode.PRD_ID = Product.PRD_ID
                  and CustomerProductCode.CUS_ID = @customerIdForSorting";

    private const string CampaignProductJoinStatement = @"
          left outer join MarkActRow
                 on MarkActRow.PRD_ID = Product.PRD_ID
                 and MarkActRow.MA_ID = @campaignIdForSorting";

    /// <summary>
    /// Replaced with a gen-info definition id, so each definition gets its own table aliases and
    /// several definitions can be joined in one query without alias clashes.
    /// </summary>
    internal const string GenInfoInternalIdMacro = @"%GenInfoInternalId%";
    /// <summary>
    /// Casts GI_Ref and GI_Ref2 to int so the gen-info joins can compare them with Product.PRD_ID
    /// and the customer id parameter. The gen-info joins select from GenInfoInteger, so this WITH
    /// clause must be part of any query that uses them.
    /// </summary>
    private const string WithGenInfoStatement = @"
          with GenInfoInteger AS (select GenInfo.GI_Info as GI_Info,
                                         GenInfo.GIT_ID as GIT_ID,                    
                                         cast(GenInfo.GI_Ref as int) as GI_Ref,
                                         cast(GenInfo.GI_Ref2 as int) as GI_Ref2
                                    from GenInfo)";
    /// <summary>
    /// Product-level gen info: GI_Ref holds the product id.
    /// </summary>
    private const string GenInfoProductJoinStatement = @"
          left outer join GenInfoInteger as GenInfo" + GenInfoInternalIdMacro + @"
                  on GenInfo" + GenInfoInternalIdMacro + @".GIT_ID = GenInfoT" + GenInfoInternalIdMacro + @".GIT_ID
                 and GenInfo" + GenInfoInternalIdMacro + @".GI_Ref =  Product.PRD_ID";
    /// <summary>
    /// Product-at-customer gen info: GI_Ref holds the customer and GI_Ref2 holds the product.
    /// </summary>
    private const string GenInfoProductAtCustomerJoinStatement = @"
          left outer join GenInfoInteger as GenInfo" + GenInfoInternalIdMacro + @"
                  on GenInfo" + GenInfoInternalIdMacro + @".GIT_ID = GenInfoT" + GenInfoInternalIdMacro + @".GIT_ID
                 and GenInfo" + GenInfoInternalIdMacro + @".GI_Ref =  @customerIdForSorting
                 and GenInfo" + GenInfoInternalIdMacro + @".GI_Ref2 =  Product.PRD_ID";


    /// <summary>
    /// The macro appears twice. For definition id 7 this becomes "left outer join GenInfoT as
    /// GenInfoT7 on GenInfoT7.GIT_ID = 7", which the GenInfo7 join then matches on GIT_ID.
    /// </summary>
    private const string GenInfoTJoinStatement = @"
          left outer join GenInfoT as GenInfoT" + GenInfoInternalIdMacro + @"
                  on GenInfoT" + GenInfoInternalIdMacro + @".GIT_ID = " + GenInfoInternalIdMacro;


    /// <summary>
    /// A correlated subquery that returns the entered answer for one question and product, falling
    /// back to the automatic answer when Answer is null. %questionId% matches
    /// MonitoringQuestionIdMacro and has to be replaced with a numeric id before the text is valid
    /// SQL.
    /// </summary>
    internal const string TextMonitoringQuestionSortingStatement = @"
         (select coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer)
            from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
           where TmpMonitoringAnswerRows.GuID = TemporaryMonitoringAvailableProducts.GuID
             and TmpMonitoringAnswerRows.QuestionID =%questionId%
             and TmpMonitoringAnswerRows.ProductID = Product.PRD_ID)";


    /// <summary>
    /// Joins Product a second time under the ProductCustomSorting alias, giving custom sorting
    /// statements an alias they can refer to.
    /// </summary>
    internal const string ProductCustomSortingStatement = @"
         left outer join Product as ProductCustomSorting 
           on ProductCustomSorting.PRD_ID = Product.PRD_ID";

    internal const string CustomerParameterForSorting = @"@customerIdForSorting";
    internal const string UserParameterForSorting = @"@userIdForSorting";
    internal const string MonitoringDefinitonParameterForSorting = @"@monitoringIdForSorting";
    internal const string CampaignParameterForSorting = @"@campaignIdForSorting";
    internal const string SalesTeamParameterForSorting = @"@salesTeamIdForSorting";
    internal const string ProductFlagParameterForSorting = @"@productFlagForSorting";
    internal const string ProductCodelist1ParameterForSorting = @"@productCodelist1ForSorting";
    internal const string ProductCodelist2ParameterForSorting = @"@productCodelist2ForSorting";
    internal const string ProductCodelist3ParameterForSorting = @"@productCodelist3ForSorting";
    internal const string ProductCodelist4ParameterForSorting = @"@productCodelist4ForSorting";
    internal const string ProductCodelist5ParameterForSorting = @"@productCodelist5ForSorting";
    internal const string ProductCodelist6ParameterForSorting = @"@productCodelist6ForSorting";
    internal const string ProductCodelist7ParameterForSorting = @"@productCodelist7ForSorting";
    internal const string ProductCodelist8ParameterForSorting = @"@productCodelist8ForSorting";
    internal const string ProductCodelist9ParameterForSorting = @"@productCodelist9ForSorting";
    internal const string ProductCodelist10ParameterForSorting = @"@productCodelist10ForSorting";
    internal const string ProductCodelist11ParameterForSorting = @"@productCodelist11ForSorting";
    internal const string ProductCodelist12ParameterForSorting = @"@productCodelist12ForSorting";
    /// <summary>
    /// Placeholder text, not a SQL parameter: it is substituted textually.
    /// </summary>
    internal const string MonitoringQuestionIdMacro = @"%questionId%";
    internal const string CurrentDateTimeParameterForSorting = @"@currentDateTimeSorting";
    internal const string HierarchyIntTypeParameterForSorting = @"@hierarchyIntType";
    internal const string AssortmentRowStatusParameterForSorting = @"@assortmentRowStatus";
    internal const string MonitoringAnswerTemporaryIdParameterForSorting = @"@monitoringAnswerTemporaryId";


    /// <summary>
    /// Sort terms in the order they were added.
    /// </summary>
    private readonly List<SortingDescription> _sortings;
    /// <summary>
    /// Filled only by AddSortingByCustom.
    /// </summary>
    private readonly List<DbParameter> _dbParameters = new List<DbParameter>();
    /// <summary>
    /// May hold duplicates. It is read only through Any to decide which joins are needed.
    /// </summary>
    private readonly List<MonitoringStaticColumnType> _staticColumnTypes;
    /// <summary>
    /// Keyed by gen-info definition id. The first column type registered for an id is kept, and
    /// later registrations of the same id with another type are ignored.
    /// </summary>
    private readonly Dictionary<int, MonitoringStaticColumnType> _genInfoIds;

    /// <summary>
    /// This flag and the next one force the listing and minimum-must-list joins even though no
    /// static column type was recorded for them.
    /// </summary>
    private bool _sortingByProductListingSequenceNumber;
    private bool _sortingByProductMinimumMustListSequenceNumber;
    /// <summary>
    /// Makes GetSortingJoinStatement add the ProductCustomSorting join.
    /// </summary>
    private bool _isAddedSortingByCustom;

    public MonitoringProductSortingBuilder()
    {
      _sortings = new List<SortingDescription>();
      _staticColumnTypes = new List<MonitoringStaticColumnType>();
      _genInfoIds = new Dictionary<int, MonitoringStaticColumnType>();
    }

    /// <summary>
    /// Exposes the live list in insertion order, not a copy.
    /// </summary>
    internal IEnumerable<SortingDescription> SortingDescriptions
    {
      get
      {
        return _sortings;
      }
    }

    public void AddSortingByProductName(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("Product.PRD_NAME", direction));
    }

    /// <summary>
    /// The field string holds two expressions, so rows are grouped by whether PRD_REALID is null
    /// before they are ordered by its value.
    /// </summary>
    public void AddSortingByProductId(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("Product.PRD_REALID is null, Product.PRD_REALID", direction));
    }

    /// <summary>
    /// 2147483648 is one above the largest 32-bit signed integer, so in ascending order a product
    /// with no sequence number sorts after every product with an int value.
    /// </summary>
    public void AddSortingByProductSequenceNumber(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("coalesce(Product.PRD_SeqNo,2147483648)", direction));
    }

    /// <summary>
    /// Sets the flag so that the ListedProducts join, which this expression depends on, is emitted.
    /// </summary>
    public void AddSortingByProductListingSequenceNumber(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("coalesce(ListedProducts.Seqno,2147483648)", direction));
      _sortingByProductListingSequenceNumber = true;
    }

    /// <summary>
    /// Sets the flag that makes GetSortingJoinStatement fill and join
    /// MinimumMustListProductsInternal.
    /// </summary>
    public void AddSortingByProductMinimumMustListSequenceNumber(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("coalesce(MinimumMustListProductsInternal.Seqno,2147483648)", direction));
      _sortingByProductMinimumMustListSequenceNumber = true;
    }

    /// <summary>
    /// References the ProdCategory alias, which this builder does not join itself.
    /// </summary>
    public void AddSortingByProductCategoryName(SortingDirection direction)
    {
      _sortings.Add(new SortingDescription("ProdCategory.PRC_Name", direction));
    }

    /// <summary>
    /// For ProductInfo questions, the question is cast to DateStaticColumn and then to the gen-info
    /// subclass that matches its column type. If the object is not that class, the cast throws
    /// InvalidCastException. The sorting term is added whatever the question type.
    /// </summary>
    public void AddSortingByQuestionAnswer(DateMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.ProductInfo)
      {
        var staticQuestion = ((DateStaticColumn)question);

        _staticColumnTypes.Add(staticQuestion.StaticColumnType);

        switch (staticQuestion.StaticColumnType)
        {
          case MonitoringStaticColumnType.ProductGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductGenInfoDateStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductGenInfoDateStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
            }
            break;

          case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductAtCustomerGenInfoDateStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductAtCustomerGenInfoDateStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
            }
            break;

          default:
            break;
        }
      }

      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// A static column records its type only when it is ProductInfo. The term is added unless that
    /// recorded type is Validation. A non-static question is added only when its type is Question,
    /// and it is ignored otherwise.
    /// </summary>
    public void AddSortingByQuestionAnswer(IntegerMonitoringQuestion question, SortingDirection direction)
    {
      if (question is IntegerStaticColumn staticQuestion)
      {
        MonitoringStaticColumnType? staticColumnType = null;

        if (question.Type == MonitoringQuestionType.ProductInfo)
        {
          _staticColumnTypes.Add(staticQuestion.StaticColumnType);
          staticColumnType = staticQuestion.StaticColumnType;
        }

        // Worked cases: a static column that is not ProductInfo leaves the value null and is
        // added. A ProductInfo Validation column fails every clause and is skipped. Any other
        // ProductInfo column is added.
        if (!staticColumnType.HasValue || staticColumnType != MonitoringStaticColumnType.Validation || staticColumnType == null)
        {
          _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
        }
      }
      else if (question.Type == MonitoringQuestionType.Question)
      {
        _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
      }
    }

    /// <summary>
    /// Only Question-type facings are added. Any other type leaves the builder unchanged.
    /// </summary>
    public void AddSortingByQuestionAnswer(FacingsMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.Question)
      {
        _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
      }
    }

    /// <summary>
    /// Same flow as the date overload, with the decimal static column classes.
    /// </summary>
    public void AddSortingByQuestionAnswer(DecimalMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.ProductInfo)
      {
        var staticQuestion = ((DecimalStaticColumn)question);

        _staticColumnTypes.Add(staticQuestion.StaticColumnType);

        switch (staticQuestion.StaticColumnType)
        {
          case MonitoringStaticColumnType.ProductGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductGenInfoDecimalStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductGenInfoDecimalStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
            }
            break;

          case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductAtCustomerGenInfoDecimalStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductAtCustomerGenInfoDecimalStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
            }
            break;

          default:
            break;
        }
      }

      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// Adds the question's sorting field with no join bookkeeping.
    /// </summary>
    public void AddSortingByQuestionAnswer(LinearSpaceMonitoringQuestion question, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// Text questions can be one of three gen-info subclasses per column type. The nested switch
    /// registers the definition id for whichever subclass matches. If none matches, no join is
    /// registered, but the term is still added.
    /// </summary>
    public void AddSortingByQuestionAnswer(TextMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.ProductInfo)
      {
        var staticQuestion = ((TextStaticColumn)question);

        _staticColumnTypes.Add(staticQuestion.StaticColumnType);

        switch (staticQuestion.StaticColumnType)
        {
          case MonitoringStaticColumnType.ProductGenInfo:
            switch (question)
            {
              case ProductGenInfoTextStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
                }
                break;
              case ProductGenInfoOneFromManyStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
                }
                break;
              case ProductGenInfoManyFromManyStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
                }
                break;
            }
            break;

          case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
            switch (question)
            {
              case ProductAtCustomerGenInfoTextStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
                }
                break;
              case ProductAtCustomerGenInfoOneFromManyStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
                }
                break;
              case ProductAtCustomerGenInfoManyFromManyStaticColumn questionWithType:
                if (!_genInfoIds.ContainsKey(questionWithType.GenInfoDefinitionId))
                {
                  _genInfoIds.Add(questionWithType.GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
                }
                break;
            }
            break;

          default:
            break;
        }
      }

      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// Same flow as the date overload, with the logical static column classes.
    /// </summary>
    public void AddSortingByQuestionAnswer(LogicalMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.ProductInfo)
      {
        var staticQuestion = ((LogicalStaticColumn)question);

        _staticColumnTypes.Add(staticQuestion.StaticColumnType);

        switch (staticQuestion.StaticColumnType)
        {
          case MonitoringStaticColumnType.ProductGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductGenInfoLogicalStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductGenInfoLogicalStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductGenInfo);
            }
            break;

          case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
            if (!_genInfoIds.ContainsKey(((ProductAtCustomerGenInfoLogicalStaticColumn)staticQuestion).GenInfoDefinitionId))
            {
              _genInfoIds.Add(((ProductAtCustomerGenInfoLogicalStaticColumn)staticQuestion).GenInfoDefinitionId, MonitoringStaticColumnType.ProductAtCustomerGenInfo);
            }
            break;

          default:
            break;
        }
      }

      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// This overload and the next three add the field unchanged and record no column type.
    /// </summary>
    public void AddSortingByQuestionAnswer(DistributionMonitoringQuestion question, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    public void AddSortingByQuestionAnswer(ShelfLevelComplianceMonitoringQuestion question, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    public void AddSortingByQuestionAnswer(PriceMonitoringQuestion question, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    public void AddSortingByQuestionAnswer(OutOfStockMonitoringQuestion question, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// Records the static column type but registers no gen-info id, so only the listing,
    /// assortment, campaign or product-code joins can be triggered through it.
    /// </summary>
    public void AddSortingByQuestionAnswer(OneFromManyMonitoringQuestion question, SortingDirection direction)
    {
      if (question.Type == MonitoringQuestionType.ProductInfo)
      {
        var staticQuestion = ((OneFromManyStaticColumn)question);

        _staticColumnTypes.Add(staticQuestion.StaticColumnType);
      }

      _sortings.Add(new SortingDescription(question.GetSortingField(), direction));
    }

    /// <summary>
    /// orderOfItem is passed unchanged to GetSortingField. This group of historical overloads
    /// records no column types or joins.
    /// </summary>
    public void AddSortingByQuestionAnswer(IntegerHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(DecimalHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(DistributionHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(DateHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(FacingsHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(LogicalHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(OutOfStockHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    public void AddSortingByQuestionAnswer(TextHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }
    
    public void AddSortingByQuestionAnswer(OneFromManyHistoricalAnswerMonitoringQuestion question, int orderOfItem, SortingDirection direction)
    {
      _sortings.Add(new SortingDescription(question.GetSortingField((orderOfItem)), direction));
    }

    /// <summary>
    /// Adds the custom statement with a null direction. It appends the repository's default
    /// parameters, and each call appends them again. It then sets the flag so the
    /// ProductCustomSorting join is emitted.
    /// </summary>
    public void AddSortingByCustom(IMonitoringAnswer monitoringAnswer, CustomMonitoringProductSorting customMonitoringProductSorting)
    {
      _sortings.Add(new SortingDescription(customMonitoringProductSorting.SortingStatement, null));

      // Throws InvalidCastException if the answer does not implement IMonitoringAnswerInternal.
      var defaultParameters = ((IMonitoringAnswerInternal)monitoringAnswer).GetMonitoringConfigurationRepository().GetDefaultParameters(null, null);

      if (defaultParameters != null)
      {
        _dbParameters.AddRange(defaultParameters);
      }

      _isAddedSortingByCustom = true;
    }

    /// <summary>
    /// Returns a new array, so changes to it do not affect the builder.
    /// </summary>
    internal DbParameter[] GetDbParameters()
    {
      return _dbParameters.ToArray();
    }

    /// <summary>
    /// Builds the joins in a fixed order: product code, campaign, listing, assortment, minimum
    /// must-list, gen-info pairs, then custom sorting. This is not a pure read: it can call
    /// SetListedProductsForMonitorings and InsertMinimumMustListProducts. Its output must be paired
    /// with GetWithStatement whenever gen-info ids exist.
    /// </summary>
    internal string GetSortingJoinStatement(Customer customer, SalesTeam salesTeam,
                                            IMonitoringAnswerInternal monitoringAnswerInternal)
    {
      var result = new StringBuilder();

      if (IsCustomerProductCodeSortingActive())
      {
        result.AppendLine(CustomerProductCodeJoinStatement);
      }

      if (IsSomeCampaignSortingActive())
      {
        result.AppendLine(CampaignProductJoinStatement);
      }

      if (IsSomeListingSortingActive())
      {

        // Called before the join text is appended, and the assortment branch below calls it too.
        monitoringAnswerInternal.SetListedProductsForMonitorings(false);

        result.AppendLine(ListedProductsJoinStatement);
      }

      if (IsSomeAssortmentProductRowSortingActive())
      {
        monitoringAnswerInternal.SetListedProductsForMonitorings(false);

        result.AppendLine(AssortmentProductRowJoinStatement);
      }


      if (IsSomeMinimumMustListSortingActive())
      {
        // Fills the table this join reads. customer must be non-null whenever minimum must-list
        // sorting was added.
        MinimumMustListProducts.InsertMinimumMustListProducts(customer.CustomerInternalId);

        result.AppendLine(MinimumMustListProductsJoinStatement);
      }

      // Each definition id gets a GenInfoT join followed by the GenInfo join for its type. The
      // GenInfo join's condition refers to the GenInfoT alias, so the two must stay in this order.
      foreach (var genInfo in _genInfoIds)
      {
        result.AppendLine(GenInfoTJoinStatement.Replace(GenInfoInternalIdMacro, genInfo.Key.ToString()));

        switch (genInfo.Value)
        {
          case MonitoringStaticColumnType.ProductGenInfo:
            result.AppendLine(GenInfoProductJoinStatement.Replace(GenInfoInternalIdMacro, genInfo.Key.ToString()));
            break;

          case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
            result.AppendLine(GenInfoProductAtCustomerJoinStatement.Replace(GenInfoInternalIdMacro, genInfo.Key.ToString()));
            break;

          default:
            break;
        }
      }

      // Emitted once, however many custom sortings were added.
      if (_isAddedSortingByCustom)
      {
        result.AppendLine(ProductCustomSortingStatement);
      }

      return result.ToString();
    }

    /// <summary>
    /// Returns an empty string when no gen-info ids were registered, because only the gen-info
    /// joins use the GenInfoInteger expression.
    /// </summary>
    internal string GetWithStatement()
    {
      if (!_genInfoIds.Any())
      {
        return string.Empty;
      }

      return WithGenInfoStatement;
    }

    /// <summary>
    /// True if any listing static column was recorded or the listing sequence-number sorting was
    /// added.
    /// </summary>
    private bool IsSomeListingSortingActive()
    {
      return _staticColumnTypes.Any(x => x == MonitoringStaticColumnType.ListingLReserved ||
                                         x == MonitoringStaticColumnType.ListingLReserved2 ||
                                         x == MonitoringStaticColumnType.ListingMaxRPrice ||
                                         x == MonitoringStaticColumnType.ListingMinRPrice ||
                                         x == MonitoringStaticColumnType.ListingMustList ||
                                         x == MonitoringStaticColumnType.ListingNReserved ||
                                         x == MonitoringStaticColumnType.ListingNReserved2 ||
                                         x == MonitoringStaticColumnType.ListingRPrice ||
                                         x == MonitoringStaticColumnType.ListingSeqno ||
                                         x == MonitoringStaticColumnType.ListingTReserved ||
                                         x == MonitoringStaticColumnType.ListingTReserved2 ||
                                         x == MonitoringStaticColumnType.ListingValidFrom ||
                                         x == MonitoringStaticColumnType.ListingValidTill) ||
             _sortingByProductListingSequenceNumber;
    }

    /// <summary>
    /// Only recorded column types count here; no separate flag can force this join.
    /// </summary>
    private bool IsSomeAssortmentProductRowSortingActive()
    {
      return _staticColumnTypes.Any(x => x == MonitoringStaticColumnType.AssortmentRowTReserved ||
                                        x == MonitoringStaticColumnType.AssortmentRowLReserved ||
                                        x == MonitoringStaticColumnType.AssortmentRowNReserved ||
                                        x == MonitoringStaticColumnType.AssortmentRowTReserved2 ||
                                        x == MonitoringStaticColumnType.AssortmentRowLReserved2 ||
                                        x == MonitoringStaticColumnType.AssortmentRowNReserved2 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist1 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist2 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist3 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist4 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist5 ||
                                        x == MonitoringStaticColumnType.AssortmentRowCodelist6);
    }

    private bool IsSomeMinimumMustListSortingActive()
    {
      return _sortingByProductMinimumMustListSequenceNumber;
    }

    /// <summary>
    /// A ProductCode static column makes the CustomerProductCode join necessary.
    /// </summary>
    private bool IsCustomerProductCodeSortingActive()
    {
      return _staticColumnTypes.Any(x => x == MonitoringStaticColumnType.ProductCode);
    }


    /// <summary>
    /// True if any of the seven campaign column types was recorded.
    /// </summary>
    private bool IsSomeCampaignSortingActive()
    {
      return _staticColumnTypes.Any(x => x == MonitoringStaticColumnType.CampaignLReserved ||
                                         x == MonitoringStaticColumnType.CampaignLReserved2 ||
                                         x == MonitoringStaticColumnType.CampaignNReserved ||
                                         x == MonitoringStaticColumnType.CampaignNReserved2 ||
                                         x == MonitoringStaticColumnType.CampaignRPrice ||
                                         x == MonitoringStaticColumnType.CampaignTReserved ||
                                         x == MonitoringStaticColumnType.CampaignTReserved2);
    }
  }
}
