/*
 * Persists filled-in form answers and removes them, inside database transactions. Save works out
 * the answer's status, inserts or updates the FormAnswer header row, and then rewrites the answer
 * rows per question, including photo tags and multi-photo attachments with their own tags. When a
 * contract is given, other answers stored for that contract are deleted first. Delete and the
 * contract cleanup share DeleteAnswer, which clears the child tables before the header row. Every
 * statement goes through DatabaseContext.Current.Database, so the transaction opened by Save or
 * Delete covers all of that work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.Recommendations.Repository;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Forms.Repository
{
   /// <summary>
   /// Keeps no state of its own; all SQL lives in the constants below, and every method works
   /// through the shared DatabaseContext.
   /// </summary>
   internal class FormAnswerRepository
   {
      /// <summary>
      /// Creates the FormAnswer header row with every foreign key, including the customer, user and
      /// recommendation that the update statement never changes afterwards.
      /// </summary>
      private const string InsertStatement = @"
         insert into FormAnswer
            (FA_ID,
             FA_Status,
             FA_Posted,
             FA_Signature,
             FRM_ID,
             CUS_ID,
             USR_ID,
             APP_ID,
             CNT_ID,
             TRIP_ID,
             REC_ID,
             AD_ID,
             FA_LastChanged)
         values
            (@answerId,
             @answerStatus,
             @answerPosted,
             @answerSignature,
             @formId,
             @customerId,
             @userId,
             @activityId,
             @contractId,
             @tripId,
             @recommendationId,
            @activeDeploymentId,
            @lastChanged)";

      /// <summary>
      /// Rewrites only the status, timestamps, signature and the activity, contract, trip and
      /// deployment links; FRM_ID, CUS_ID, USR_ID and REC_ID keep the values written at insert.
      /// </summary>
      private const string UpdateStatement = @"
         update FormAnswer 
            set FA_Status = @answerStatus,
                FA_Posted = @answerPosted,
                FA_Signature = @answerSignature,
                APP_ID = @activityId,
                CNT_ID = @contractId,
                TRIP_ID = @tripId,
                AD_ID = @activeDeploymentId,
                FA_LastChanged = @lastChanged
          where FA_ID = @answerId";

      private const string DeleteStatement = @"
         delete from FormAnswer
          where FA_ID = @answerId";

      /// <summary>
      /// Records a newly inserted answer together with its form and activity; DeleteAnswer removes
      /// this entry again by ANS_ID.
      /// </summary>
      private const string InsertTmpTemporaryEditableAnswerStatement = @"
         insert into EditableFormAnswers
            (FRM_ID,        
             ANS_ID,         
             APP_ID)
         values
            (@frmId,
             @ansId,
             @appId)";

      private const string DeleteTmpEditableAnswerStatement = @"
         delete from EditableFormAnswers
          where EditableFormAnswers.ANS_ID = @ansId";

      /// <summary>
      /// One row per answered question: photo questions fill FAR_StorageFileName and leave FAR_Ans
      /// null, and all other questions do the reverse.
      /// </summary>
      private const string InsertAnswerStatement = @"
         insert into FormAnswerRows
            (FA_ID,
             FQ_ID,
             FAR_Ans,
             FAR_StorageFileName,
             FAR_PhotoUploaded,
             FAR_PhotoCreatedAt)
         values
            (@answerId,
             @questionId,
             @rawAnswer,
             @storageFileName,
             @photoUploaded,
             @photoCreatedAt)";

      /// <summary>
      /// One row per picture of a multi-photo question, keyed by FARA_ID and ordered by FARA_SeqNo.
      /// </summary>
      private const string InsertAnswerAttachmentStatement = @"
            insert into FormAnswerRowAttachment
            (FARA_ID,
             FA_ID,
             FQ_ID,
             FARA_SeqNo,
             FARA_StorageFileName,
             FARA_Uploaded,
             FARA_CreatedAt)
         values
            (@attachmentId,
             @answerId,
             @questionId,
             @seqNo,
             @storageFileName,
             @photoUploaded,
             @photoCreatedAt)";

      /// <summary>
      /// Links a tag to a single-photo question's answer.
      /// </summary>
      private const string InsertAnswerTagStatement = @"
            insert into FormAnswerRowTag
            (FA_ID,
             FQ_ID,
             FQT_ID)
         values
            (@answerId,
             @questionId,
             @tagId)";

      /// <summary>
      /// Links a tag to one specific attachment of a multi-photo answer.
      /// </summary>
      private const string InsertAnswerAttagmentTagStatement = @"
            insert into FormAnswerRowAttachmentTag
            (FA_ID,
             FQ_ID,
             FARA_ID,
             FQT_ID)
         values
            (@answerId,
             @questionId,
             @attachmentId,
             @tagId)";


      /// <summary>
      /// This and the next three deletes match on FA_ID alone, so they clear the whole answer
      /// unless OnlyQuestionIDStatement is appended.
      /// </summary>
      private const string DeleteAnswerAttachmentStatement = @"
         delete from FormAnswerRowAttachment
          where FormAnswerRowAttachment.FA_ID = @answerId";

      private const string DeleteAnswerAttachmentTagStatement = @"
         delete from FormAnswerRowAttachmentTag
          where FormAnswerRowAttachmentTag.FA_ID = @answerId";

      private const string DeleteAnswerTagsStatement = @"
         delete from FormAnswerRowTag
          where FormAnswerRowTag.FA_ID = @answerId";

      private const string DeleteAllAnswersStatement = @"
         delete from FormAnswerRows
          where FA_ID = @answerId";

      private const string OnlyQuestionIDStatement = @"
         and FQ_ID = @questionId";

      /// <summary>
      /// Lists every answer id attached to a contract; RemoveOldContractAnswers uses it to find
      /// answers to discard.
      /// </summary>
      private const string SelectContractFormAnswersStatement = @"
            select fa_id as FormAnswerInternalId 
            from FormAnswer
            where cnt_id = @contractInternalId";

      /// <summary>
      /// Writes the whole answer in one transaction: the header row first, then the question rows,
      /// then the recommendation log. On return formAnswer has its AnswerInternalId, LastChanged
      /// and TemporaryAnswerInternalId set.
      /// </summary>
      internal void Save(FormAnswer formAnswer, User userOwner, Activity activityOwner, Customer customer, bool isDraft, int? contractInternalId = null, Recommendation recommendation = null)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
            {
               // The generator is built from the owning user's device and supplies both the new
               // answer id and any missing attachment ids below.
               var idGenerator = new DatabaseIdGenerator(userOwner.Device);

               var customerId = customer != null ? (int?)customer.CustomerInternalId : null;
               var activityId = activityOwner != null ? (int?)activityOwner.GetActivityInternalId() : null;

               // Set once, so the insert or update and the object in memory carry the same
               // timestamp.
               formAnswer.LastChanged = CurrentDateTime.Instance.Get();

               DateTime? answerPosted = null;

               // Trip and recommendation are optional; their ids stay null when absent and are
               // written as null.
               var tripId = formAnswer.Trip?.TripInternalId;
               var recommendationId = recommendation?.RecommendationInternalId;

               // Example: not a draft, AvailableAt is DrivenByTask and activityOwner is null, so
               // the status falls to Realized and answerPosted gets the current time.
               var availabilityStatus = formAnswer.FormDefinition.AvailableAt;

               // A draft is always Delayed, whatever the form's availability. A finished answer
               // stays FinalizedEditable when the form is available outside a visit, or when it is
               // task-driven and tied to an activity. Anything else becomes Realized.
               FormAnswerStatus formAnswerStatus;
               if (isDraft)
               {
                  formAnswerStatus = FormAnswerStatus.Delayed;
               }
               else if (availabilityStatus == FormAvailableAt.OutsideVisit ||
                 (availabilityStatus == FormAvailableAt.DrivenByTask &&
                    activityOwner != null))
               {
                  formAnswerStatus = FormAnswerStatus.FinalizedEditable;
               }
               else
               {
                  formAnswerStatus = FormAnswerStatus.Realized;
                  answerPosted = CurrentDateTime.Instance.Get();
               }

               // Runs before the insert or update, so this answer is never removed by the contract
               // cleanup when it already has an id; a new answer has no id yet, so every earlier
               // answer of the contract is deleted.
               if (contractInternalId.HasValue)
               {
                  RemoveOldContractAnswers(formAnswer, contractInternalId);
               }

               // A missing internal id means the answer was never stored, so it is inserted;
               // otherwise the existing row is updated.
               if (!formAnswer.AnswerInternalId.HasValue)
               {
                  formAnswer.AnswerInternalId = idGenerator.GenerateTabId(DatabaseTable.FormAnswer);

                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertStatement,
                     false,
                     new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                     new DbIntParameter("answerStatus", (int)formAnswerStatus),
                     new DbDateTimeParameter("answerPosted", answerPosted),
                     new DbBlobParamter("answerSignature", formAnswer.Signature, true),
                     new DbIntParameter("userId", userOwner.UserInternalId),
                     new DbIntParameter("formId", formAnswer.FormDefinition.FormDefinitionInternalId),
                     new DbIntParameter("customerId", customerId),
                     new DbIntParameter("activityId", activityId),
                     new DbIntParameter("contractId", contractInternalId),
                     new DbIntParameter("tripId", tripId),
                     new DbBigIntParameter("recommendationId", recommendationId),
                     new DbIntParameter("activeDeploymentId", formAnswer.FormDefinition.ActiveDeploymentInternalId),
                     new DbDateTimeParameter("lastChanged", formAnswer.LastChanged));

                  // Only new answers get this entry; a missing activity is stored as 0 rather than
                  // null.
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertTmpTemporaryEditableAnswerStatement,
                     false,
                     new DbIntParameter("frmId", formAnswer.FormDefinition.FormDefinitionInternalId),
                     new DbIntParameter("ansId", formAnswer.AnswerInternalId),
                     new DbIntParameter("appId", activityId ?? 0)
                     );
               }
               else
               {
                  // answerPosted is only non-null for Realized, so saving again as a draft or
                  // editable answer writes null into FA_Posted.
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     UpdateStatement,
                     false,
                     new DbIntParameter("answerStatus", (int)formAnswerStatus),
                     new DbDateTimeParameter("answerPosted", answerPosted),
                     new DbBlobParamter("answerSignature", formAnswer.Signature, true),
                     new DbIntParameter("activityId", activityId),
                     new DbIntParameter("contractId", contractInternalId),
                     new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                     new DbIntParameter("tripId", tripId),
                     new DbIntParameter("activeDeploymentId", formAnswer.FormDefinition.ActiveDeploymentInternalId),
                     new DbDateTimeParameter("lastChanged", formAnswer.LastChanged));

                  // All question rows are dropped here and rewritten by the loop below, so a
                  // question whose answer is now blank ends up with no row.
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     DeleteAllAnswersStatement,
                     false,
                     new DbIntParameter("answerId", formAnswer.AnswerInternalId));

               }

               // The temporary repository is re-keyed from the old temporary id to the real id,
               // which needs the old value before the next line overwrites it.
               var frmTemporaryRepo = formAnswer.FormTemporaryRepository.Value;
               frmTemporaryRepo.UpdateTemporaryFormAnswerInternalId(formAnswer.AnswerInternalId.ToString(), formAnswer.TemporaryAnswerInternalId);
               formAnswer.TemporaryAnswerInternalId = formAnswer.AnswerInternalId.ToString();
               
               // Clears per-question tags or attachments first, then reinserts rows only for
               // questions whose AnswerData is not blank.
               foreach (var question in formAnswer.FormQuestionRepository.Value.QuestionStorage.Values)
               {

                  // These deletes run whether or not the question is answered, so an emptied photo
                  // question also loses its tags and an emptied multi-photo question loses its
                  // attachments.
                  if (question is PhotoFormQuestion)
                  {
                     DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteAnswerTagsStatement + OnlyQuestionIDStatement,
                    false,
                    new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                    new DbIntParameter("questionId", question.QuestionInternalId));

                  }
                  else if (question is MultiPhotoFormQuestion)
                  {
                     DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteAnswerAttachmentStatement + OnlyQuestionIDStatement,
                    false,
                    new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                    new DbIntParameter("questionId", question.QuestionInternalId));

                     DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteAnswerAttachmentTagStatement + OnlyQuestionIDStatement,
                    false,
                    new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                    new DbIntParameter("questionId", question.QuestionInternalId));
                  }

                  // Blank or whitespace answers produce no row, no tags and no attachments.
                  if (!string.IsNullOrWhiteSpace(question.AnswerData))
                  {
                     // The row stores AnswerData in exactly one column, chosen by question.Type:
                     // the file name for photos, the raw text for everything else.
                     DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertAnswerStatement,
                        true,
                        new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                        new DbIntParameter("questionId", question.QuestionInternalId),
                        new DbStringParameter("rawAnswer", question.Type != FormQuestionType.Photo ? question.AnswerData : null, true),
                        new DbStringParameter("storageFileName", question.Type == FormQuestionType.Photo ? question.AnswerData : null, true),
                        new DbBoolParamter("photoUploaded", question.PhotoUploaded),
                        new DbDateTimeParameter("photoCreatedAt", question.PhotoCreationDate)
                     );

                     var photoQuestion = question as PhotoFormQuestion;
                     if (photoQuestion != null)
                     {
                        // The photo question is told about the id before its tags collection is
                        // loaded, and only then is the collection read for the inserts.
                        photoQuestion.AnswerInternalIdWasChanged();

                        var tagsCollection = photoQuestion.GetTagsCollection();
                        tagsCollection.LoadItems();

                        // Tags are inserted one statement per tag; an empty collection inserts
                        // nothing.
                        if (tagsCollection.Any())
                        {
                           foreach (var tag in tagsCollection)
                           {
                              DatabaseContext.Current.Database.ExecuteNonQuery(
                                 InsertAnswerTagStatement,
                                 true,
                                 new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                                 new DbIntParameter("questionId", question.QuestionInternalId),
                                 new DbIntParameter("tagId", tag.TagId)
                              );
                           }
                        }
                     }
                     else
                     {
                        var attachmentsQuestion = question as MultiPhotoFormQuestion;
                        if(attachmentsQuestion != null)
                        {
                           // Existing attachments and their tags for this question are cleared
                           // again just before the current list is inserted.
                           DatabaseContext.Current.Database.ExecuteNonQuery(
                                  DeleteAnswerAttachmentStatement + OnlyQuestionIDStatement,
                                  false,
                                  new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                                  new DbIntParameter("questionId", question.QuestionInternalId));

                           DatabaseContext.Current.Database.ExecuteNonQuery(
                              DeleteAnswerAttachmentTagStatement + OnlyQuestionIDStatement,
                              false,
                              new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                              new DbIntParameter("questionId", question.QuestionInternalId));

                           foreach (var answer in attachmentsQuestion.GetAnswer())
                           {
                              // Attachments already stored keep their id; new ones get one from
                              // GenerateMaxPlusOneId on the attachment table, and the id is
                              // written back onto the answer object.
                              answer.InternalId = answer.InternalId ?? idGenerator.GenerateMaxPlusOneId(DatabaseTable.FormAnswerRowAttachment);

                              DatabaseContext.Current.Database.ExecuteNonQuery(
                                 InsertAnswerAttachmentStatement,
                                 true,
                                 new DbIntParameter("attachmentId", answer.InternalId),
                                 new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                                 new DbIntParameter("questionId", question.QuestionInternalId),
                                 new DbIntParameter("seqNo", answer.SeqNo),
                                 new DbStringParameter("storageFileName", answer.FileName, true),
                                 new DbBoolParamter("photoUploaded", answer.Uploaded),
                                 new DbDateTimeParameter("photoCreatedAt", answer.Created)
                                 );

                              // A tags collection is built per attachment from the question id,
                              // the answer and the attachment id, so each picture's tags are saved
                              // under its own FARA_ID; InternalId was filled at the top of this
                              // iteration.
                              var tagsCollection = new FormQuestionTagsCollection(question.QuestionInternalId, formAnswer, answer.InternalId.Value);
                              tagsCollection.LoadItems();

                              if (tagsCollection.Any())
                              {
                                 foreach (var tag in tagsCollection)
                                 {
                                    DatabaseContext.Current.Database.ExecuteNonQuery(
                                       InsertAnswerAttagmentTagStatement,
                                       true,
                                       new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                                       new DbIntParameter("questionId", question.QuestionInternalId),
                                       new DbIntParameter("attachmentId", answer.InternalId.Value),
                                       new DbIntParameter("tagId", tag.TagId)
                                       );
                                 }
                              }
                           }
                        }
                     }

                     // Runs only for questions that produced a row.
                     DisableInitAnswer(question);
                  }
               }
               // The recommendation log needs both a recommendation and an activity; with either
               // missing, nothing is logged.
               if (recommendation != null && activityOwner != null)
               {
                  var recommendationRepository = new RecommendationRepository();
                  // Called inside the same transaction, so the log and the answer are committed
                  // together.
                  recommendationRepository.SaveRecommendationActivityLog(recommendation, activityOwner);
               }
            
         });
      }

      /// <summary>
      /// Deletes the stored answer and, when a recommendation and activity are both given, its
      /// recommendation log, all in one transaction.
      /// </summary>
      internal void Delete(FormAnswer formAnswer, Activity activityOwner, Recommendation recommendation)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
             {
               DeleteAnswer(formAnswer.AnswerInternalId);
               if (recommendation != null && activityOwner != null)
               {
                  var recommendationRepository = new RecommendationRepository();
                  recommendationRepository.DeleteRecommendationActivityLog(recommendation, activityOwner);
               }
                  
             });

         // Runs after the transaction, leaving the object marked as unsaved so that a later Save
         // inserts it again.
         formAnswer.AnswerInternalId = null;
      }
      /// <summary>
      /// Removes an answer with all dependent rows: tags, attachment tags, attachments, the
      /// editable-answer entry and the question rows, all keyed by FA_ID, go before the FormAnswer
      /// row itself. It opens no transaction of its own and relies on its callers for that.
      /// </summary>
      private static void DeleteAnswer(int? answerInternalId)
      {
            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteAnswerTagsStatement,
               false,
               new DbIntParameter("answerId", answerInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteAnswerAttachmentTagStatement,
               false,
               new DbIntParameter("answerId", answerInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteAnswerAttachmentStatement,
               false,
               new DbIntParameter("answerId", answerInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                 DeleteTmpEditableAnswerStatement,
                 false,
                 new DbIntParameter("ansId", answerInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteAllAnswersStatement,
               false,
               new DbIntParameter("answerId", answerInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteStatement,
               false,
               new DbIntParameter("answerId", answerInternalId));
      }
      /// <summary>
      /// Only logical, numeric, text and wholesaler questions have their init disabled; any other
      /// type is left unchanged. Each cast assumes Type matches the runtime class and throws
      /// InvalidCastException if it does not.
      /// </summary>
      private void DisableInitAnswer(FormQuestion formQuestion)
      {
         switch (formQuestion.Type)
         {
            case FormQuestionType.Logical:
               ((LogicalFormQuestion)formQuestion).DisableInit();
               break;

            case FormQuestionType.Numeric:
               ((NumericFormQuestion)formQuestion).DisableInit();
               break;

            case FormQuestionType.Text:
               ((TextFormQuestion)formQuestion).DisableInit();
               break;

            case FormQuestionType.Wholesaler:
               ((WholesalerFormQuestion)formQuestion).DisableInit();
               break;
         }
      }

      /// <summary>
      /// Deletes every answer of the contract except the one being saved.
      /// </summary>
      private static void RemoveOldContractAnswers(FormAnswer formAnswer, int? contractInternalId)
      {
         // All ids are collected and the reader is disposed before any delete runs, so no delete
         // is issued while the query is still being read.
         var answers = new List<int>();

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
            SelectContractFormAnswersStatement,
            true,
            new DbIntParameter("contractInternalId", contractInternalId)))
         {
            foreach (var item in reader)
            {
               // A null id is read as 0, and DeleteAnswer is then called with 0 unless the current
               // answer's id happens to be 0.
               answers.Add(item.GetIntValue("FormAnswerInternalId") ?? 0);
            }
         }

         foreach (var answer in answers)
         {
            // Comparing int with int? is false when the current answer has no id, so nothing is
            // skipped for a new answer.
            if (answer != formAnswer.AnswerInternalId)
            {
               DeleteAnswer(answer);
            }
         }
      }
   }
}
