/*
 * Counts answer rows that miss their target for one monitoring question, and writes or relinks the
 * row that ties a temporary answer GUID to its saved answer id, monitoring, activity and customer.
 * Every query reads its ids from the shared IMonitoringAnswerInternal at call time. Saved data is
 * keyed by MonitoringAnswerInternalId, and temporary rows by TemporaryAnswerInternalId. The bool
 * overloads choose between saved and temporary tables, while the int overloads always read
 * temporary rows narrowed to one product category. GetDigitalProcessStatus maps the saved answer's
 * nullable flag to a DigitalProcessStatus.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
   /// <summary>
   /// All SQL here is sent through DatabaseContext.Current.Database, so each call uses whatever
   /// database context is current on the calling thread at that moment.
   /// </summary>
   internal class MonitoringAnswerRepository
   {
      #region Constants

      /// <summary>
      /// Creates the single link row for a temporary answer, with the GUID as its key. Both
      /// InsertNewAnswer overloads reuse it with the same five parameters.
      /// </summary>
      private const string InsertTemporaryAnswer = @"
         insert into TemporaryMonitoringAnswer (
            GuID,
            MonitoringID,
            MonitoringAnswerID,
            ActivityID,
            CustomerID)
         values (
            @tmpAnswerId,
            @monitoringId,
            @monitoringAnswerID,
            @activityID,
            @customerID
         )";

      /// <summary>
      /// Rewrites only the saved answer id on the link row whose GuID matches. If no row with that
      /// GUID exists yet, nothing is changed and no error is raised.
      /// </summary>
      private const string UpdateTemporaryAnswerIdStatement = @"
         update TemporaryMonitoringAnswer 
           set MonitoringAnswerID = @monitoringAnswerID
         where GuID = @tmpAnswerId";

      /// <summary>
      /// Reads the digitally processed flag of one saved answer. If no row matches, the scalar
      /// comes back as null, which the caller treats like a null flag.
      /// </summary>
      private const string SelectMonitoringRowDigitallyProcessedStatement = @"
         select MonitoringAns.MTA_DigitallyProcessed as DigitallyProcessed
           from MonitoringAns
          where MonitoringAns.MTA_ID = @mtaId";

      /// <summary>
      /// A facings row counts as an exception when both target fields are set and the target is
      /// greater than the answer. The manual Answer is used when present, otherwise
      /// AutomaticAnswer, cast to integer. Example: TargetValue 5, Answer null and AutomaticAnswer
      /// 3 gives 5 &gt; 3, so the row is counted. With Answer 6, 5 &gt; 6 is false and it is not.
      /// </summary>
      private const string SelectFacingsTargetExceptionCountStatement = @"
         select Count() as Count
           from MonitoringAns
               join MonitoringAnsRow
                 on MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRow.MTDR_ID = @questionId 
                and MonitoringAnsRow.MTAR_TargetDescription is not null 
                and MonitoringAnsRow.MTAR_TargetValue is not null
                and MonitoringAnsRow.MTAR_TargetValue > cast(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) as integer)
          where MonitoringAns.MTA_ID = @mtaId";

      /// <summary>
      /// Same facings test as the saved query, but applied to temporary rows found by answer GUID
      /// and QuestionID. No join is needed.
      /// </summary>
      private const string SelectTemporaryFacingsTargetExceptionCountStatement = @"
         select Count() as Count
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerRows.TargetValue is not null
            and TemporaryMonitoringAnswerRows.TargetValue > cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as integer)";

      /// <summary>
      /// Out-of-stock reverses the comparison: a row counts when the target is less than
      /// AutomaticAnswer, and a manual Answer is ignored. Example: TargetValue 1 and
      /// AutomaticAnswer 3 gives 1 &lt; 3, so the row is counted.
      /// </summary>
      private const string SelectOutOfStockTargetExceptionCountStatement = @"
         select Count() as Count
           from MonitoringAns
               join MonitoringAnsRowProdCat
                 on MonitoringAnsRowProdCat.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRowProdCat.MTDR_ID = @questionId 
                and MonitoringAnsRowProdCat.MTARPRC_TargetDescription is not null 
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue is not null
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue < cast(MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer as numeric)
          where MonitoringAns.MTA_ID = @mtaId";

      /// <summary>
      /// Temporary twin of the out-of-stock count, with the same less-than test on AutomaticAnswer
      /// only.
      /// </summary>
      private const string SelectTemporaryOutOfStockTargetExceptionCountStatement = @"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue < cast(TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)";

      /// <summary>
      /// Distribution counts a row when the target is greater than AutomaticAnswer, cast to
      /// numeric. Any manual Answer is not consulted.
      /// </summary>
      private const string SelectDistributionTargetExceptionCountStatement = @"
         select Count() as Count
           from MonitoringAns
               join MonitoringAnsRowProdCat
                 on MonitoringAnsRowProdCat.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRowProdCat.MTDR_ID = @questionId 
                and MonitoringAnsRowProdCat.MTARPRC_TargetDescription is not null 
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue is not null
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue > cast(MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer as numeric)
          where MonitoringAns.MTA_ID = @mtaId";

      /// <summary>
      /// Temporary twin of the distribution count, using the greater-than test on AutomaticAnswer
      /// alone.
      /// </summary>
      private const string SelectTemporaryDistributionExceptionCountStatement = @"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue > cast(TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)";

      /// <summary>
      /// Share of shelf uses the same greater-than test as facings, with the manual answer taking
      /// precedence over the automatic one. It casts to numeric rather than integer, so fractional
      /// answers are compared as they are.
      /// </summary>
      private const string SelectShareOfShelfTargetExceptionCountStatement = @"
         select Count() as Count
           from MonitoringAns
               join MonitoringAnsRowProdCat
                 on MonitoringAnsRowProdCat.MTA_ID = MonitoringAns.MTA_ID
                and MonitoringAnsRowProdCat.MTDR_ID = @questionId 
                and MonitoringAnsRowProdCat.MTARPRC_TargetDescription is not null 
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue is not null
                and MonitoringAnsRowProdCat.MTARPRC_TargetValue > cast(coalesce(MonitoringAnsRowProdCat.MTARPRC_Answer, MonitoringAnsRowProdCat.MTARPRC_AutomaticAnswer) as numeric)
          where MonitoringAns.MTA_ID = @mtaId";

      /// <summary>
      /// Temporary twin of the share-of-shelf count, with coalesce of Answer and AutomaticAnswer
      /// cast to numeric.
      /// </summary>
      private const string SelectTemporaryShareOfShelfExceptionCountStatement = @"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue > cast(coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) as numeric)";

      private const string OnlyProductCategoriesForCategoryRowsStatement = @"
      and exists (select 1
                    from ProdCat
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_ID = TemporaryMonitoringAnswerProductCategoryRows.ProductCategoryID
                          and SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                          and not SubProdCat.PRC_ID = ProdCat.PRC_ID
                   where ProdCat.PRC_ID = @categoryId)";

      private const string OnlyProductCategoriesForProductRowsStatement = @"
      and exists (select 1
                    from ProdCat
                         join Product 
                           on Product.PRD_ID = TemporaryMonitoringAnswerRows.ProductID
                         join ProdCat as SubProdCat
                           on SubProdCat.PRC_ID = Product.PRC_ID
                          and SubProdCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
                   where ProdCat.PRC_ID = @categoryId)";
      #endregion

      /// <summary>
      /// Supplies the saved and temporary answer ids. They are read on every call, so later changes
      /// to them are seen by the next query.
      /// </summary>
      private readonly IMonitoringAnswerInternal _monitoringAnswer;

      #region Constructor

      internal MonitoringAnswerRepository(IMonitoringAnswerInternal monitoringAnswer)
      {
         this._monitoringAnswer = monitoringAnswer;
      }
      #endregion 

      #region Get Target Exception Count

      /// <summary>
      /// With fromTemporary true, rows are matched by the temporary answer GUID. Otherwise the
      /// saved answer id is used, joined through MonitoringAns. Both paths return the count from
      /// the facings target test.
      /// </summary>
      public int GetTargetExceptionCount(FacingsMonitoringQuestion question, bool fromTemporary)
      {
         if (fromTemporary)
         {

            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectTemporaryFacingsTargetExceptionCountStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
         else
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectFacingsTargetExceptionCountStatement, true,
               new DbIntParameter("mtaId", _monitoringAnswer.MonitoringAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
      }

      public int GetTargetExceptionCount(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion, bool fromTemporary)
      {
         if (fromTemporary)
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectTemporaryShareOfShelfExceptionCountStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId));
         }
         else
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectShareOfShelfTargetExceptionCountStatement, true,
               new DbIntParameter("mtaId", _monitoringAnswer.MonitoringAnswerInternalId),
               new DbIntParameter("questionId", monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId));
         }
      }

      /// <summary>
      /// Same saved-or-temporary switch as the facings overload, but it uses the out-of-stock
      /// less-than test.
      /// </summary>
      public int GetTargetExceptionCount(OutOfStockMonitoringQuestion question, bool fromTemporary)
      {
         if (fromTemporary)
         {

            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectTemporaryOutOfStockTargetExceptionCountStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
         else
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectOutOfStockTargetExceptionCountStatement, true,
               new DbIntParameter("mtaId", _monitoringAnswer.MonitoringAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
      }

      /// <summary>
      /// Same saved-or-temporary switch, but it uses the distribution greater-than test on the
      /// automatic answer.
      /// </summary>
      public int GetTargetExceptionCount(DistributionMonitoringQuestion question, bool fromTemporary)
      {
         if (fromTemporary)
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectTemporaryDistributionExceptionCountStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
         else
         {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(SelectDistributionTargetExceptionCountStatement, true,
               new DbIntParameter("mtaId", _monitoringAnswer.MonitoringAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId));
         }
      }

      #endregion 
       
      #region Get Filtered Temporary TargetExceptionCountStatement

      /// <summary>
      /// The int overloads always query temporary rows, and none of them can read saved answers.
      /// This one appends the product-row filter, so it counts facings exceptions only for products
      /// in productCategoryInternalId or any category below it.
      /// </summary>
      public int GetTargetExceptionCount(FacingsMonitoringQuestion question, int productCategoryInternalId)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(@"
         select Count() as Count
           from TemporaryMonitoringAnswerRows
          where TemporaryMonitoringAnswerRows.GuID = @guId
            and TemporaryMonitoringAnswerRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerRows.TargetValue is not null
            and TemporaryMonitoringAnswerRows.TargetValue > cast(coalesce(TemporaryMonitoringAnswerRows.Answer, TemporaryMonitoringAnswerRows.AutomaticAnswer) as integer)" + OnlyProductCategoriesForProductRowsStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("categoryId", productCategoryInternalId));
      }

      /// <summary>
      /// Appends the category-row filter. Only rows whose category lies strictly below
      /// productCategoryInternalId are counted, and a row for that category itself is left out.
      /// </summary>
      public int GetTargetExceptionCount(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion, int productCategoryInternalId)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(@"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue > cast(coalesce(TemporaryMonitoringAnswerProductCategoryRows.Answer, TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer) as numeric)" + OnlyProductCategoriesForCategoryRowsStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", monitoringCategoryQuestion.MonitoringCategoryQuestionInternalId),
               new DbIntParameter("categoryId", productCategoryInternalId));
      }

      /// <summary>
      /// Out-of-stock less-than test on temporary category rows, limited to categories strictly
      /// below productCategoryInternalId.
      /// </summary>
      public int GetTargetExceptionCount(OutOfStockMonitoringQuestion question, int productCategoryInternalId)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(@"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue < cast(TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)" + OnlyProductCategoriesForCategoryRowsStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("categoryId", productCategoryInternalId));
      }

      /// <summary>
      /// Distribution greater-than test on temporary category rows, limited to categories strictly
      /// below productCategoryInternalId.
      /// </summary>
      public int GetTargetExceptionCount(DistributionMonitoringQuestion question, int productCategoryInternalId)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<int>(@"
         select Count() as Count
           from TemporaryMonitoringAnswerProductCategoryRows
          where TemporaryMonitoringAnswerProductCategoryRows.GuID = @guId
            and TemporaryMonitoringAnswerProductCategoryRows.QuestionID = @questionId 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetDescription is not null 
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue is not null
            and TemporaryMonitoringAnswerProductCategoryRows.TargetValue > cast(TemporaryMonitoringAnswerProductCategoryRows.AutomaticAnswer as numeric)" + OnlyProductCategoriesForCategoryRowsStatement, true,
               new DbGuidParameter("guId", _monitoringAnswer.TemporaryAnswerInternalId),
               new DbIntParameter("questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("categoryId", productCategoryInternalId));
      }
      #endregion 

      #region Update da answer
      /// <summary>
      /// Copies the answer's current saved id onto its existing link row. That row must already
      /// have been created with the same GUID through InsertNewAnswer, or the update changes
      /// nothing.
      /// </summary>
      public void UpdateTemporaryAnswerId(EditableMonitoringAnswer editableMonitoringAnswer)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryAnswerIdStatement, true,
            new DbGuidParameter("@tmpAnswerId", editableMonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("@monitoringAnswerID", editableMonitoringAnswer.MonitoringAnswerInternalId));
      }

      /// <summary>
      /// Reads MonitoringDefinition and Customer through member access, so a null in either throws
      /// NullReferenceException before any SQL runs.
      /// </summary>
      internal void InsertNewAnswer(EditableMonitoringAnswer editableMonitoringAnswer)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswer, true,
            new DbGuidParameter("@tmpAnswerId", editableMonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("@monitoringId", editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
            new DbIntParameter("@monitoringAnswerID", editableMonitoringAnswer.MonitoringAnswerInternalId),
            new DbIntParameter("@activityID", editableMonitoringAnswer.ActivityId),
            new DbIntParameter("@customerID", editableMonitoringAnswer.Customer.CustomerInternalId));
      }

      /// <summary>
      /// Writes the same link row as the editable overload, but takes its values from a historical
      /// answer.
      /// </summary>
      internal void InsertNewAnswer(HistoricalMonitoringAnswer historicalMonitoringAnswer)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswer, true,
            new DbGuidParameter("@tmpAnswerId", historicalMonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("@monitoringId", historicalMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
            new DbIntParameter("@monitoringAnswerID", historicalMonitoringAnswer.MonitoringAnswerInternalId),
            new DbIntParameter("@activityID", historicalMonitoringAnswer.ActivityId),
            new DbIntParameter("@customerID", historicalMonitoringAnswer.Customer.CustomerInternalId));
      }

      #endregion

      /// <summary>
      /// Returns NotMarked when there is no saved answer id, or when the stored flag is null or has
      /// no row; otherwise it maps true to Completed and false to Pending.
      /// </summary>
      internal DigitalProcessStatus GetDigitalProcessStatus()
      {
         // Stays NotMarked unless a saved id exists and the query returns a non-null flag.
         var digitallyProcessed = DigitalProcessStatus.NotMarked;

         // With no saved answer id there is no MonitoringAns row to read, so the database is not
         // queried at all.
         if (_monitoringAnswer.MonitoringAnswerInternalId.HasValue)
         {
            var digitallyProcessedStatus = DatabaseContext.Current.Database.ExecuteScalar<bool?>(
               SelectMonitoringRowDigitallyProcessedStatement, true,
               new DbIntParameter("mtaId", _monitoringAnswer.MonitoringAnswerInternalId)
               );

            if (digitallyProcessedStatus.HasValue)
               digitallyProcessed = digitallyProcessedStatus.Value ? DigitalProcessStatus.Completed : DigitalProcessStatus.Pending;
         }

         return digitallyProcessed;
      }
   }
}
