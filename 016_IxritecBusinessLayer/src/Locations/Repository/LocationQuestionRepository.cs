/*
 * Reads location questions, their answer options and their stored answers from the database.
 * GetLocationQuestion loads a question's definition and picks a typed question class from its
 * FieldID. Each typed question's LocationQuestionFieldId then names the column to read from the
 * matching answer query. The three answer queries use the same three-id filter on
 * LocationDataProductAnswer and differ only in the four columns they select. GetOneFromManyAnswer
 * resolves the stored option id against the question's already loaded AnswerOptions rather than
 * querying the item table again.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations.Repository
{
   internal class LocationQuestionRepository
   {
      /// <summary>
      /// FieldID decides which question type GetLocationQuestion builds. The reserved and scanner
      /// columns are not read here; the whole row is passed to the question constructor.
      /// </summary>
      private const string LocationQuestionStatemnet = @"
         select LocationProductQuestion.LPQ_ID as LocationQuestionInternalId,
                LocationProductQuestion.LPQ_FieldID as FieldID,
                LocationProductQuestion.LPQ_QuestionText as QuestionText,
                LocationProductQuestion.LPQ_Mandatory as IsMandatory,
                LocationProductQuestion.LPQ_TReserved as TextField,
                LocationProductQuestion.LPQ_LReserved as IntegerField,
                LocationProductQuestion.LPQ_NReserved as DecimalField,
                LocationProductQuestion.LPQ_AnswerByScanner as AnswerByScanner
           from LocationProductQuestion
          where LocationProductQuestion.LPQ_ID = @questionId";

      /// <summary>
      /// Options are ordered by sequence number, so the returned list keeps that order even though
      /// the sequence column itself is not selected.
      /// </summary>
      private const string LocationQuestionItemStatemnet = @"
         select LocationProductQuestionItem.LPQI_ID as LocationQuestionItemInternalId,
                LocationProductQuestionItem.LPQI_ItemText as LocationQuestionItemText
           from LocationProductQuestionItem
          where LocationProductQuestionItem.LPQ_ID = @questionId
            order by LocationProductQuestionItem.LPQI_SequenceNumber";

      /// <summary>
      /// The aliases Number1 to Number4 are the same strings GetLocationQuestion matches for
      /// numeric questions, and GetNumberAnswer reads the one named by the question's
      /// LocationQuestionFieldId.
      /// </summary>
      private const string LocationNumberAnswerStatement = @"
         select LocationDataProductAnswer.LDPA_Number1 as Number1,
                LocationDataProductAnswer.LDPA_Number2 as Number2,
                LocationDataProductAnswer.LDPA_Number3 as Number3,
                LocationDataProductAnswer.LDPA_Number4 as Number4
         from LocationDataProductAnswer
         where     LocationDataProductAnswer.LDPA_ID = @locationProductId
               AND LocationDataProductAnswer.LDE_ID = @locationElementId
               AND LocationDataProductAnswer.LD_ID = @locationId";

      /// <summary>
      /// Same filter and shape as the number query, with the DecimalNumber1 to DecimalNumber4
      /// aliases read by GetDecimalNumberAnswer.
      /// </summary>
      private const string LocationDecimalNumberAnswerStatement = @"
         select LocationDataProductAnswer.LDPA_DecimalNumber1 as DecimalNumber1,
                LocationDataProductAnswer.LDPA_DecimalNumber2 as DecimalNumber2,
                LocationDataProductAnswer.LDPA_DecimalNumber3 as DecimalNumber3,
                LocationDataProductAnswer.LDPA_DecimalNumber4 as DecimalNumber4
         from LocationDataProductAnswer
         where     LocationDataProductAnswer.LDPA_ID = @locationProductId
               AND LocationDataProductAnswer.LDE_ID = @locationElementId
               AND LocationDataProductAnswer.LD_ID = @locationId";

      /// <summary>
      /// These columns hold option ids, read as ints, which GetOneFromManyAnswer matches against
      /// the ids of the question's answer options.
      /// </summary>
      private const string LocationOneFromManyAnswerStatement = @"
         select LocationDataProductAnswer.LDPA_OneFromMany1 as OneFromMany1,
                LocationDataProductAnswer.LDPA_OneFromMany2 as OneFromMany2,
                LocationDataProductAnswer.LDPA_OneFromMany3 as OneFromMany3,
                LocationDataProductAnswer.LDPA_OneFromMany4 as OneFromMany4
         from LocationDataProductAnswer
         where     LocationDataProductAnswer.LDPA_ID = @locationProductId
               AND LocationDataProductAnswer.LDE_ID = @locationElementId
               AND LocationDataProductAnswer.LD_ID = @locationId";

      /// <summary>
      /// The question definition is looked up by its id alone; the location, element id and product
      /// id are only handed to the question constructor along with the row.
      /// </summary>
      internal LocationQuestion GetLocationQuestion(Location location, int? locationElementInternalId, int? locationProductInternalId, int locationQuestionInternalId)
      {
         LocationQuestion locationQuestion = null;

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationQuestionStatemnet,
            cacheCommand: true,
            parameters:
            new DbParameter[] { new DbIntParameter("questionId", locationQuestionInternalId) }))
         {
            // A missing question throws, but an unrecognised FieldID returns null, so callers must
            // handle both outcomes.
            if (row == null)
            {
               throw new RecordNotFoundException();
            }

            // FieldID is trimmed before matching, so a padded value such as "Number1  " still
            // selects NumericLocationQuestion. The switch compares case-sensitively, so "number1"
            // matches no case.
            switch (row.GetStringValue("FieldID", trim: true))
            {
               case "DecimalNumber1":
               case "DecimalNumber2":
               case "DecimalNumber3":
               case "DecimalNumber4":
                  locationQuestion = new DecimalLocationQuestion(location, locationElementInternalId, locationProductInternalId, row);
                  break;

               case "Number1":
               case "Number2":
               case "Number3":
               case "Number4":
                  locationQuestion = new NumericLocationQuestion(location, locationElementInternalId, locationProductInternalId, row);
                  break;

               case "OneFromMany1":
               case "OneFromMany2":
               case "OneFromMany3":
               case "OneFromMany4":
                  locationQuestion = new OneFromManyLocationQuestion(location, locationElementInternalId, locationProductInternalId, row);
                  break;

               // Any other FieldID leaves locationQuestion null, and that null is returned.
               default:
                  break;
            }
         }

         return locationQuestion;
      }

      /// <summary>
      /// Returns an empty list when the question has no items. An item whose id column is null gets
      /// id 0.
      /// </summary>
      internal IEnumerable<OneFromManyLocationQuestionAnswerOption> GetAnswerOptions(int locationQuestionInternalId)
      {
         List<OneFromManyLocationQuestionAnswerOption> answerOptions = new List<OneFromManyLocationQuestionAnswerOption>();

         // Unlike the other queries here, this one passes cacheCommand false.
         using (var rows = DatabaseContext.Current.Database.ExecuteQuery(LocationQuestionItemStatemnet,
            cacheCommand: false,
            parameters:
            new DbParameter[] { new DbIntParameter("questionId", locationQuestionInternalId) }))
         {
            // AddRange enumerates the rows inside the using block. Returning the lazy Select
            // directly would defer reading until after the result had been disposed.
            answerOptions.AddRange(rows.Select(row =>
               new OneFromManyLocationQuestionAnswerOption(
                  row.GetIntValue("LocationQuestionItemInternalId").GetValueOrDefault(),
                  row.GetStringValue("LocationQuestionItemText", trim: true))));
         }

         return answerOptions;
      }

      /// <summary>
      /// Both a missing answer row and a null column give null, so a caller cannot tell them apart.
      /// </summary>
      internal int? GetNumberAnswer(int locationProductInternalId, int locationElementid, int locationId, NumericLocationQuestion numericLocationQuestion)
      {
         int? result = null;

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationNumberAnswerStatement,
            cacheCommand: true,
            parameters:
            new DbParameter[] {
                  new DbIntParameter("locationProductId", locationProductInternalId),
                  new DbIntParameter("locationElementId", locationElementid),
                  new DbIntParameter("locationId", locationId) }))
         {
            if (row != null)
            {
               // The column is chosen at run time from the question: a question whose field id is
               // Number3 returns that row's Number3 value.
               result = row.GetIntValue(numericLocationQuestion.LocationQuestionFieldId);
            }
         }

         return result;
      }

      /// <summary>
      /// Mirrors GetNumberAnswer but reads a decimal column, and it also returns null for a missing
      /// row or a null column.
      /// </summary>
      internal decimal? GetDecimalNumberAnswer(int locationProductInternalId, int locationElementid, int locationId, DecimalLocationQuestion decimalLocationQuestion)
      {
         decimal? result = null;

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationDecimalNumberAnswerStatement,
            cacheCommand: true,
            parameters:
            new DbParameter[] {
                  new DbIntParameter("locationProductId", locationProductInternalId),
                  new DbIntParameter("locationElementId", locationElementid),
                  new DbIntParameter("locationId", locationId) }))
         {
            if (row != null)
            {
               result = row.GetDecimalValue(decimalLocationQuestion.LocationQuestionFieldId);
            }
         }

         return result;
      }

      /// <summary>
      /// Returns null when there is no answer row, the column is null, or the stored id matches
      /// none of the loaded options.
      /// </summary>
      internal OneFromManyLocationQuestionAnswerOption GetOneFromManyAnswer(int locationProductInternalId, int locationElementid, int locationId, OneFromManyLocationQuestion oneFromManyLocationQuestion)
      {
         OneFromManyLocationQuestionAnswerOption locationAnswer = null;

         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationOneFromManyAnswerStatement,
            cacheCommand: true,
            parameters:
            new DbParameter[] {
                  new DbIntParameter("locationProductId", locationProductInternalId),
                  new DbIntParameter("locationElementId", locationElementid),
                  new DbIntParameter("locationId", locationId) }))
         {
            if (row != null)
            {
               var answerOptionInternalId = row.GetIntValue(oneFromManyLocationQuestion.LocationQuestionFieldId);

               // SingleOrDefault throws if two options share an id, so option ids must be unique
               // within a question. For example, a stored id of 42 with options 41 and 43 loaded
               // gives null.
               locationAnswer = (answerOptionInternalId != null) ?
                  oneFromManyLocationQuestion.AnswerOptions.SingleOrDefault(x => x.OneFromManyLocationQuestionAnswerOptionInternalId == answerOptionInternalId) :
                  null;
            }
         }

         return locationAnswer;
      }
   }
}
