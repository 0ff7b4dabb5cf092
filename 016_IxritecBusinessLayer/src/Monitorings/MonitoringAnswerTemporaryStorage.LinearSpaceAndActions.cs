/*
 * Reads and writes the per-session temporary answer tables, each session keyed by a Guid that
 * scopes almost every query through DatabaseContext.Current.Database. A product's answer row is
 * set up in one of two ways: copied from a stored answer when the answer has a persisted id, or
 * initialized by question type through InitializeQuestionInternal. Saving facings can also create
 * or update the linked linear space answer for the same product. Availability checks build SQL by
 * substituting a parent-answer condition into statement macros, and marked actions use a
 * read-then-write upsert. Several statements join TemporaryMonitoringAvailableProducts, so that
 * table must already be filled for the Guid.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Receives container elements with actual answers stored in database
   /// </summary>
   internal partial class MonitoringAnswerTemporaryStorage
   {  
      #region LinearSpace - Facings

      /// <summary>
      /// Updates recalculate Linear space answer
      /// </summary>
      internal void UpdateRecalculateLinearSpaceAnswerOnProduct(
         Guid guid,
         int monitoringInternalId,
         int facingsQuestionInternalId,
         int productInternalId)
      {
         // Runs a single-row lookup that reports whether a linear space answer already exists for
         // this product and which linear space question belongs to the monitoring; a null row
         // means neither branch runs and nothing is written.
         using (DbDataReaderRow resultDbRow =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(
            CheckLinearSpaceAnswerAndQuestionIdStatement,
               false,
               new DbParameter[] {                  
                  new DbGuidParameter("@guId", guid),
                  new DbIntParameter("@monitoringId", monitoringInternalId),
                  new DbIntParameter("@productId", productInternalId),
                  new DbIntParameter("@facingsInitializationType", FacingsInitializationType),
                  new DbIntParameter("@linearSpaceQuestionType", (Int32)(MonitoringQuestionDataType.LinearSpace))
               }))
         {
            if (resultDbRow != null)
            {
               // ExistsQuestionID decides between update and insert; LinearSpaceQuestionId is
               // passed as @questionId in both branches and may itself be null.
               Int32? existsQuestionId = resultDbRow.GetIntValue("ExistsQuestionID");
               Int32? linearSpaceQuestionId = resultDbRow.GetIntValue("LinearSpaceQuestionId");

               // The product macro is replaced with the literal parameter name "@productId", so
               // both statements act on this one product, bound through the parameter rather than
               // inlined.
               if (existsQuestionId.HasValue)
               {
                  //update
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     UpdateLinearSpaceAnswerStatement.Replace(LinearSpaceAnswerProductMacro, "@productId"),
                     true,
                     new DbParameter[] {
                        new DbGuidParameter("@guId", guid),
                        new DbIntParameter("@facingsQuestionId", facingsQuestionInternalId),
                        new DbIntParameter("@questionId", linearSpaceQuestionId),
                        new DbIntParameter("@productId", productInternalId)
                     });    
               }
               else
               {
                  //insert
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertLinearSpaceAnswerStatement.Replace(LinearSpaceAnswerProductMacro, "@productId"),
                     true,
                     new DbParameter[]
                     {                                 
                        new DbIntParameter("@facingsQuestionId", facingsQuestionInternalId),
                        new DbGuidParameter("@guId", guid),
                        new DbIntParameter("@QFacings", (Int32)(MonitoringQuestionDataType.Facings)),
                        new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),                        
                        new DbIntParameter("@monitoringId", monitoringInternalId),
                        new DbIntParameter("@questionId", linearSpaceQuestionId),
                        new DbIntParameter("@productId", productInternalId)                        
                     });
               }
            }
         }
      }

      #endregion LinearSpace - Facings


      #region TEMP TABLES INIT DATA

      /// <summary>
      /// Inserts all temporary product row
      /// </summary>
      /// <param name="answerInternalId">The answer application wide identificator</param>
      internal void InsertAllTemporaryProductRow(Guid guId, Int32 answerInternalId)
      {
         // Copies the temporary product rows for the given stored answer into the session
         // identified by guId, in a single statement.
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertAllTmpMonitoringProductRowAnswersStatement,
            true,
            new DbParameter[] { 
               new DbIntParameter("@monitoringAnswerId", answerInternalId),
               new DbGuidParameter("@guId", guId)
            });
      }

      /// <summary>
      /// Inserts the monitoring action on temporary storage
      /// </summary>       
      internal void InitMonitoringAction(Guid guId, Int32 answerInternalId)
      {
         // Seeds the session's temporary monitoring action data from the stored answer, in the
         // same single-statement way as the product rows above.
         DatabaseContext.Current.Database.ExecuteNonQuery(TmpInitMonitoringActionStatement,
            true,
            new DbParameter[] { 
               new DbIntParameter("@monitoringAnswerId", answerInternalId),
               new DbGuidParameter("@guId", guId)
            });
      }

      /// <summary>
      /// Materialize product if exist - takes temporary value and stores product row 
      /// </summary>
      /// <returns>False if answer row won't be created</returns>
      internal bool InsertSingleTemporaryProductRow(IMonitoringAnswerInternal answer, Int32 productId, MonitoringQuestion question)
      {
         // The check is keyed by the session Guid (TemporaryAnswerInternalId), not the persisted
         // answer id; when it returns false nothing is written and false is returned.
         bool canAddAnswerRow = CheckIfAnswerRowShouldBeAdded(answer.TemporaryAnswerInternalId, question.MonitoringQuestionInternalId, productId);
         if (canAddAnswerRow)
         {
            // A persisted answer id means the row is copied from stored data; without one, the
            // initial value is computed from the question definition.
            if (answer.MonitoringAnswerInternalId != null)
            {
               // Copies the stored row for this answer, product and question, using the storage
               // file name instead of the answer text whenever a file name is present. The join
               // limits the copy to products listed as available for this Guid, so an unavailable
               // product inserts zero rows while the method still returns true.
               DatabaseContext.Current.Database.ExecuteNonQuery(@"
         insert into TemporaryMonitoringAnswerRows(
            GuID,
            QuestionID,
            ProductID,
            Answer,
            AutomaticAnswer,
            UserActionID,
            TargetDescription,
            TargetValue,
            PhotoUploaded,
            PhotoCreatedAt
             )
          select 
            @guId,
            MonitoringAnsRow.MTDR_ID,
            MonitoringAnsRow.PRD_ID,
            (case when MonitoringAnsRow.MTAR_StorageFileName is null
               then MonitoringAnsRow.MTAR_Answer
               else MonitoringAnsRow.MTAR_StorageFileName
            end),
            MonitoringAnsRow.MTAR_AutomaticAnswer,
            MonitoringAnsRow.MTAR_UserAction,
            MonitoringAnsRow.MTAR_TargetDescription,
            MonitoringAnsRow.MTAR_TargetValue,
            MonitoringAnsRow.MTAR_PhotoUploaded,
            MonitoringAnsRow.MTAR_PhotoCreatedAt
           from MonitoringAnsRow
                join TemporaryMonitoringAvailableProducts
                  on TemporaryMonitoringAvailableProducts.GuID = @guId
                 and TemporaryMonitoringAvailableProducts.ProductID = MonitoringAnsRow.PRD_ID
          where MonitoringAnsRow.MTA_ID = @monitoringAnswerId
         and MonitoringAnsRow.PRD_ID = @productId
         and MonitoringAnsRow.MTDR_ID = @questionId",
                  true,
                  new DbParameter[] { 
               new DbIntParameter("@monitoringAnswerId", answer.MonitoringAnswerInternalId),
               new DbGuidParameter("@guId", answer.TemporaryAnswerInternalId),  
               new DbIntParameter("@questionId", question.MonitoringQuestionInternalId),
               new DbIntParameter("@productId", productId)
            });
            }
            else
            {
               // With a null IntType no initialization takes place, and the method still returns
               // the result of the earlier check.
               if (question.IntType != null)
               {
                  //LinearSpace question type check - Quickly fix for case when not yet Facings question type updated to LinearSpaceFacings type (old cases)                  
                  if (question.IntType.Value == FacingsInitializationType)
                  {
                     // For the facings initialization type, the facings question of this
                     // monitoring is looked up first and its id is used to recalculate the linear
                     // space answer.
                     Int32? facingsQuestionId = DatabaseContext.Current.Database.ExecuteScalar<Int32?>(
                        GetFacingsQuestionIdStatement,
                        true,
                     new DbParameter[] 
                     { 
                        new DbIntParameter("monitoringId", answer.MonitoringId),
                        new DbIntParameter("facingsDataType", (Int32)(MonitoringQuestionDataType.Facings))
                     });

                     // If the monitoring has no facings question, nothing is written for this
                     // product.
                     if (facingsQuestionId != null)
                     {
                        UpdateRecalculateLinearSpaceAnswerOnProduct(answer.TemporaryAnswerInternalId, answer.MonitoringId, facingsQuestionId.Value, productId);
                     }
                  }
                  else
                  {
                     // Supplies the integer value of each question data type and the database
                     // identifier of the facings target, so the initialization SQL can branch on
                     // type; @productId narrows the work to a single product.
                     var product = new List<DbParameter> 
                     { 
                        new DbIntParameter("@mtdId", answer.MonitoringId),
                        new DbGuidParameter("@guId", answer.TemporaryAnswerInternalId),
                        new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
                        new DbIntParameter("@QText", (Int32)(MonitoringQuestionDataType.Text)),
                        new DbIntParameter("@QDecimal", (Int32)(MonitoringQuestionDataType.Decimal)),
                        new DbIntParameter("@QInteger", (Int32)(MonitoringQuestionDataType.Integer)),
                        new DbIntParameter("@QLogical", (Int32)(MonitoringQuestionDataType.Logical)),
                        new DbIntParameter("@QDate", (Int32)(MonitoringQuestionDataType.Date)),
                        new DbIntParameter("@QOneFromMany", (Int32)(MonitoringQuestionDataType.OneFromMany)),
                        new DbIntParameter("@QImage", (Int32)(MonitoringQuestionDataType.Image)),
                        new DbIntParameter("@QLinearSpace", (Int32)(MonitoringQuestionDataType.LinearSpace)),
                        new DbIntParameter("@QOutOfStock", (Int32)(MonitoringQuestionDataType.OutOfStock)),
                        new DbIntParameter("@QDistribution", (Int32)(MonitoringQuestionDataType.Distribution)),
                        new DbIntParameter("@QShelfLevelCompliance", (Int32)(MonitoringQuestionDataType.ShelfLevelCompliance)),
                        new DbIntParameter("@QPrice", (Int32)(MonitoringQuestionDataType.Price)),
                        new DbIntParameter("@QFacings", (Int32)(MonitoringQuestionDataType.Facings)),                      
                        new DbIntParameter("@productId", productId)
            };

                     // IntType.Value is safe here because of the null check above; the question's
                     // condition is passed along so initialization can take the parent answer into
                     // account.
                     InitializeQuestionInternal(question.MonitoringQuestionInternalId, 
                        question.SuperId, 
                        question.IntType.Value,
                        question.IntParam,
                        answer, 
                        productId, 
                        question.Condition,                          
                        product);
                  }

                  // Runs after the initialization step, passing this question's own id as the
                  // facings question id.
                  if(question.DataType == MonitoringQuestionDataType.Facings)
                  {
                     UpdateRecalculateLinearSpaceAnswerOnProduct(answer.TemporaryAnswerInternalId, answer.MonitoringId, question.MonitoringQuestionInternalId, productId);
                  }
               }
            }
         }

         // The result reflects only the pre-check, not whether a row was actually inserted or
         // initialized.
         return canAddAnswerRow;
      }

      /// <summary>
      /// Checks available products for question and creates products
      /// </summary>
      internal List<Int32> GetQuestionIsAvailableForMonitoringProducts(Guid guId,
        Int32 questionInternalId,
        String questionCondition,
        Int32 monitoringDefId,
         IEnumerable<Int32> productIds = null)
      {
         List<Int32> availableProducts = new List<Int32>();
         // The default "1=0" makes the parent clause false, so without a condition only questions
         // that have no parent row can qualify.
         String parentCondition = "1=0";

         if (!String.IsNullOrEmpty(questionCondition))
         {
            // For example, a condition "and %PARENT_ANSWER% = 'Y'" becomes "1=1 and <snippet> =
            // 'Y'". The condition text is raw SQL joined onto "1=1 ", so it has to begin with a
            // connector such as "and".
            parentCondition = "1=1 " + questionCondition.Replace(
               "%PARENT_ANSWER%",
               CheckQuestionIsAvailableForMonitoringProductParentAnswerValueSnippet);
         }
         
         string sqlStmt = CheckQuestionIsAvailableForMonitoringProductsStatement;

         // A null or empty productIds both mean no product filter, so an empty IN list is never
         // generated.
         bool filterToSpecificProduct = (productIds != null && productIds.Any());
         if (filterToSpecificProduct)
         {
            sqlStmt += ProductConditionForCheckQuestionIsAvailableForMonitoringProductsStatement;

            //Type 800 approach - passing id of row directly as int set
            sqlStmt = sqlStmt.Replace(ProductIdsMacro, String.Join(",", productIds.Select(x => x)));
         }

         // The substitution happens after the product filter is appended, so a parent-condition
         // macro inside the appended snippet is replaced as well.
         sqlStmt = sqlStmt.Replace(ParentConditionMacro, parentCondition);

         // The second argument is false exactly when the statement text contains inlined ids,
         // which differ from call to call.
         using (DbDataReader result =
            DatabaseContext.Current.Database.ExecuteQuery(
            sqlStmt,
            !filterToSpecificProduct,
               new DbParameter[] 
                  { 
                     new DbGuidParameter("@guId", guId),
                     new DbIntParameter("@questionId", questionInternalId),
                     new DbIntParameter("@mtdId", monitoringDefId)
                  }))
         {
            // Rows with a null ProductID are skipped. The remaining ids are kept in reader order
            // with no de-duplication.
            foreach (DbDataReaderData row in result)
            {
               Int32? productId = row.GetIntValue("ProductID");
               if (productId != null)
               {
                  availableProducts.Add(productId.Value);
               }
            }
         }

         return availableProducts;
      }

      /// <summary>
      /// Checks available product question
      /// </summary>
      internal bool GetQuestionIsAvailableForMonitoringProduct(Guid guId,
            Int32 productId,
            Int32 questionInternalId,
            String questionCondition,
            Int32 monitoringDefId)
      {
         bool isAvailable;
         // Same parent-condition construction as above: no condition means only questions without
         // a parent can be available.
         String parentCondition = "1=0";

         if (!String.IsNullOrEmpty(questionCondition))
         {
            parentCondition = "1=1 " + questionCondition.Replace(
               "%PARENT_ANSWER%",
               CheckQuestionIsAvailableForMonitoringProductParentAnswerValueSnippet);
         }

         // The super-row left join is null when the question has no parent, which makes it
         // available regardless of the condition. Otherwise the condition is evaluated against the
         // session's temporary answer row for the parent question and the same product. The final
         // ProductID filter discards the null side of the available-products left join, so the
         // product must be listed for this Guid.
         string sqlStmt = @"
                    select 1 
                      from MonitoringDefRow             
           left outer join MonitoringDefRow as MonitoringDefRowSuper
                        on MonitoringDefRowSuper.MTD_ID = MonitoringDefRow.MTD_ID
                       and MonitoringDefRowSuper.MTDR_ID = MonitoringDefRow.MTDR_SuperID                                          
           left outer join TemporaryMonitoringAvailableProducts
                        on TemporaryMonitoringAvailableProducts.GuID = @guId
           left outer join TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows 
                        on TmpMonitoringAnswerRows.Guid = @guId 
                       and TmpMonitoringAnswerRows.QuestionId = MonitoringDefRowSuper.MTDR_ID  
                       and TemporaryMonitoringAvailableProducts.ProductID = TmpMonitoringAnswerRows.ProductID
                     where 1=1
                       and ( MonitoringDefRowSuper.MTDR_ID is null
                             or %PARENT_CONDITION%)
                       and MonitoringDefRow.MTD_ID  = @mtdId
                       and MonitoringDefRow.MTDR_ID = @questionId
            and TemporaryMonitoringAvailableProducts.ProductID = @productId";

         // Replaces the macro in the statement's "or %PARENT_CONDITION%" clause, putting the built
         // condition in place of the placeholder.
         sqlStmt = sqlStmt.Replace(ParentConditionMacro, parentCondition);

         using (DbDataReaderRow result =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(
            sqlStmt,
            true,
               new DbParameter[] 
                  { 
                     new DbGuidParameter("@guId", guId),
                     new DbIntParameter("@questionId", questionInternalId),
                     new DbIntParameter("@productId", productId),
                     new DbIntParameter("@mtdId", monitoringDefId)
                  }))
         {
            // Availability is simply whether any row matched; the selected value itself is
            // ignored.
            isAvailable = (result != null);
         }

         return isAvailable;
      }

      /// <summary>
      /// Gets the value that indicates that the question is available for a bulk answer
      /// </summary>
      /// <param name="questionInternalId">The question application wide identificator</param>
      /// <param name="questionCondition">The condition on the parent question answer</param>
      /// <param name="monitoringDefId">The monitoring definition identificator</param>
      /// <returns>The visibility of the question</returns>
      internal bool GetQuestionIsAvailableForBulkAnswer(Guid guId, Int32 questionInternalId, String questionCondition, Int32 monitoringDefId)
      {
         bool isAvailable;

         // Same parent-condition construction as in the product checks: with no condition, only a
         // question without a parent can be available for bulk answering.
         String parentCondition = "1=0";

         if (!String.IsNullOrEmpty(questionCondition))
         {
            parentCondition = "1=1 " + questionCondition.Replace(
               "%PARENT_ANSWER%",
               CheckQuestionIsAvailableForMonitoringProductParentAnswerValueSnippet);
         }

         // Unlike the per-product check, no @productId is bound here, so the question is checked
         // without narrowing to a single product.
         string sqlStmt = CheckQuestionIsAvailableForMonitoringProductStatement;

         sqlStmt = sqlStmt.Replace(ParentConditionMacro, parentCondition);

         using (DbDataReaderRow result =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(
            sqlStmt,
            true,
               new DbParameter[] 
                  { 
                     new DbGuidParameter("@guId", guId),
                     new DbIntParameter("@questionId", questionInternalId),
                     new DbIntParameter("@mtdId", monitoringDefId)
                  }))
         {
            // A returned row, whatever it contains, means the question is available for a bulk
            // answer.
            isAvailable = (result != null);
         }

         return isAvailable;
      }

      #endregion

      #region MONITORING ACTION

      /// <summary>
      /// Tries to get monitoring action column value in temporary database
      /// </summary>
      /// <param name="guId">The temporary storage identificator</param>
      /// <param name="productId">The application wide product identificator</param>
      /// <param name="questionInternalId">The application wide question identificator</param>
      /// <returns>The marked action value or null if such record is not found</returns>
      internal bool? GetMarkedActionColumnValueFromDb(Guid guId, Int32 productId, Int32 questionInternalId)
      {
         // Returns null when no action row exists for this Guid, question and product, which lets
         // callers tell "no record" apart from false.
         return DatabaseContext.Current.Database.ExecuteScalar<bool?>(
            TmpMonitoringActionStatement,
            true,
            new DbParameter[] 
                  { 
                     new DbGuidParameter("@guId", guId),
                     new DbIntParameter("@questionId", questionInternalId),
                     new DbIntParameter("@productId", productId)
                  });
      }

      /// <summary>
      /// Updates the marked action column value in temporary action table
      /// </summary>
      /// <param name="guId">The temporary storage identificator</param>
      /// <param name="productId">The application wide product identificator</param>
      /// <param name="questionInternalId">The application wide question identificator</param>
      /// <param name="mark">The value</param>
      internal void UpdateMarkedAction(Guid guId, Int32 productId, Int32 questionInternalId, Boolean mark)
      {

         // Reads before writing, so a missing row leads to an insert and an existing row to an
         // update.
         bool? oldStatement = GetMarkedActionColumnValueFromDb(guId, productId, questionInternalId);

         if (oldStatement == null)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(
             TmpInsertMonitoringActionStatement,
             true,
             new DbParameter[] { 
            new DbGuidParameter("@guId", guId),                              
            new DbIntParameter("@questionId", questionInternalId),
            new DbIntParameter("@productId", productId),  
            new DbBoolParamter("@mark", mark)                                                      
         });
         }
         else
         {
            // If the stored flag already equals mark, no statement is executed at all.
            if (oldStatement.Value != mark)
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  TmpUpdateMonitoringActionStatement,
                  true,
                  new DbParameter[] { 
                     new DbBoolParamter("@mark", mark),                     
                     new DbGuidParameter("@guId", guId),                              
                     new DbIntParameter("@questionId", questionInternalId),
                     new DbIntParameter("@productId", productId)
                  });
            }
         }
      }    

      #endregion      

      #region RECALCULATE ONE ANSWER
      
      /// <summary>
      /// Recalculates one answer from server prefilled data
      /// </summary>
      internal void RecalculateQuestion(MonitoringQuestion calculatedQuestion, IMonitoringAnswerInternal monitoringAnswer, Int32 productId)
      {
         //remove old temp row just in case someone did insert them or call recalculate multiple times on the row
         RemoveAnswerRow(monitoringAnswer.TemporaryAnswerInternalId, productId, calculatedQuestion.MonitoringQuestionInternalId);

         // Same parameter set as the initialization path of InsertSingleTemporaryProductRow, so
         // both paths feed InitializeQuestionInternal identical data type values.
         var product = new List<DbParameter> 
                     { 
                        new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId),
                        new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId),
                        new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings)),
                        new DbIntParameter("@QText", (Int32)(MonitoringQuestionDataType.Text)),
                        new DbIntParameter("@QDecimal", (Int32)(MonitoringQuestionDataType.Decimal)),
                        new DbIntParameter("@QInteger", (Int32)(MonitoringQuestionDataType.Integer)),
                        new DbIntParameter("@QLogical", (Int32)(MonitoringQuestionDataType.Logical)),
                        new DbIntParameter("@QDate", (Int32)(MonitoringQuestionDataType.Date)),
                        new DbIntParameter("@QOneFromMany", (Int32)(MonitoringQuestionDataType.OneFromMany)),
                        new DbIntParameter("@QImage", (Int32)(MonitoringQuestionDataType.Image)),
                        new DbIntParameter("@QLinearSpace", (Int32)(MonitoringQuestionDataType.LinearSpace)),
                        new DbIntParameter("@QOutOfStock", (Int32)(MonitoringQuestionDataType.OutOfStock)),
                        new DbIntParameter("@QDistribution", (Int32)(MonitoringQuestionDataType.Distribution)),
                        new DbIntParameter("@QShelfLevelCompliance", (Int32)(MonitoringQuestionDataType.ShelfLevelCompliance)),
                        new DbIntParameter("@QPrice", (Int32)(MonitoringQuestionDataType.Price)),
                        new DbIntParameter("@QFacings", (Int32)(MonitoringQuestionDataType.Facings)),                      
                        new DbIntParameter("@productId", productId)
            };

         // Requires calculatedQuestion.IntType to be non-null; reading .Value on a null Nullable
         // throws InvalidOperationException, and by then the old row has already been removed.
         InitializeQuestionInternal(calculatedQuestion.MonitoringQuestionInternalId, 
            calculatedQuestion.SuperId, 
            calculatedQuestion.IntType.Value,
            calculatedQuestion.IntParam,
            monitoringAnswer, 
            productId, 
            calculatedQuestion.Condition,                          
            product);
      }

      #endregion

      /// <summary>
      /// Delegates directly to the product repository, with no temporary storage or Guid involved.
      /// </summary>
      internal MonitoringInitProductType GetMonitoringInitProductType(MonitoringDefinition monitoringDefinition)
      {
         return _monitoringProductRepository.GetMonitoringInitProductType(monitoringDefinition);
      }
   }
}
