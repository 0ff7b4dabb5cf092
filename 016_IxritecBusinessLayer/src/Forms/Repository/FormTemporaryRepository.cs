/*
 * Keeps a per-answer working copy of a form answer in temporary tables and edits it.
 * InitTemporaryTables clears any rows under the answer's temporary id, then seeds the answer row,
 * one item per form question, existing attachments, and question and attachment tags. The Update
 * methods then overwrite single parts: the signature, one question's answer, its tags, its photo
 * list or one photo's tags. Rows in all five tables are keyed by the answer id string, which
 * UpdateTemporaryFormAnswerInternalId can rewrite across all of them. Every method reads ids and
 * data from the FormAnswer given at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Forms.Repository
{
    /// <summary>
    /// к моменту отправки формы все данные лежат во врем таблицах.
    /// после отправки данные переносятся из временных таблиц в обычные.
    /// </summary>
    internal class FormTemporaryRepository
    {
        #region Query

        /// <summary>
        /// Creates the header row for the working copy; customer, activity and user ids may be null
        /// when the caller passes no owner.
        /// </summary>
        private const string InsertTemporaryFormAnswerStatement =
        @"
         insert into TemporaryFormAnswer (
            AnswerInternalId,
            Signature,
            FormInternalId,
            CustomerInternalId,
            ActivityInternalId,
            UserInternalId)
         values (
            @answerId,
            @signature,
            @formId,
            @customerId,
            @activityId,
            @userId)";

        /// <summary>
        /// Seeds one item per question in the form, copying any saved answer whose FA_ID equals the
        /// temporary id. The left outer join keeps questions without a saved row: a form with 3
        /// questions and 1 saved answer yields 3 items, 2 of them with null answer and photo
        /// columns.
        /// </summary>
        private const string InsertTemporaryFormAnswerItemStatement =
        @"
         insert into TemporaryFormAnswerItem (
            AnswerInternalId,
            QuestionId,
            Answer,
            PhotoUploaded,
            PhotoCreatedAt)
         select @answerId,
                FormRows.FQ_ID as FormQuestionId,
                (case when FormAnswerRows.FAR_StorageFileName is null
                  then FormAnswerRows.FAR_Ans
                  else FormAnswerRows.FAR_StorageFileName
                 end),
                FormAnswerRows.FAR_PhotoUploaded,
                FormAnswerRows.FAR_PhotoCreatedAt
           from FormRows 
               join FormQuestion
                 on FormQuestion.FQ_ID = FormRows.FQ_ID  
               left outer join FormAnswerRows
                 on FormAnswerRows.FA_ID = @answerId
                and FormAnswerRows.FQ_ID = FormRows.FQ_ID
          where FormRows.FRM_ID = @formId";

        /// <summary>
        /// Copies question tags saved under the same answer id; rows for questions outside the form
        /// are copied too, since no form filter is applied.
        /// </summary>
        private const string InitializeTemporaryFormAnswerItemTagStatement =
        @"
         insert into TemporaryFormAnswerItemTag (
            AnswerInternalId,
            QuestionId,
            QuestionTagId
         )
         select @answerId, FormAnswerRowTag.FQ_ID, FormAnswerRowTag.FQT_ID
         from FormAnswerRowTag
         where FormAnswerRowTag.FA_ID = @answerId ";

        private const string InsertTemporaryFormAnswerItemTagStatement =
        @"
         insert into TemporaryFormAnswerItemTag (
            AnswerInternalId,
            QuestionId,
            QuestionTagId
         )
         values (@answerId, @questionId, @tagId)";

        /// <summary>
        /// Copies attachment tags saved under the answer id, keeping the saved attachment id so
        /// they still pair with the copied attachments.
        /// </summary>
        private const string InitializeTemporaryFormAnswerItemAttachmentTagStatement =
        @"
         insert into TemporaryFormAnswerItemAttachmentTag (
            AnswerInternalId,
            AttachmentInternalId,
            QuestionId,
            QuestionTagId
         )
         select @answerId, FormAnswerRowAttachmentTag.FARA_ID, FormAnswerRowAttachmentTag.FQ_ID, FormAnswerRowAttachmentTag.FQT_ID
         from FormAnswerRowAttachmentTag
         where FormAnswerRowAttachmentTag.FA_ID = @answerId ";

        /// <summary>
        /// Inner joins, so only attachments that exist for a question of this form are copied,
        /// keeping their id, sequence number, file name and photo flags.
        /// </summary>
        private const string InsertTemporaryFormAnswerItemAttachmentFromFormAnswerRowAttachmentStatement =
         @"
         insert into TemporaryFormAnswerItemAttachment (
            AttachmentInternalId,
            AnswerInternalId,
            QuestionId,
            SequenceNo,
            StorageFileName,
            PhotoUploaded,
            PhotoCreatedAt)
         select FormAnswerRowAttachment.FARA_ID as InternalId,
                FormAnswerRowAttachment.FA_ID,
                FormQuestion.FQ_ID as FormQuestionId,
                FormAnswerRowAttachment.FARA_SeqNo as SeqNo,
                FormAnswerRowAttachment.FARA_StorageFileName as FileName,
                FormAnswerRowAttachment.FARA_Uploaded as Uploaded,
                FormAnswerRowAttachment.FARA_CreatedAt as Created
           from FormRows 
               join FormQuestion
                 on FormQuestion.FQ_ID = FormRows.FQ_ID  
               join FormAnswerRowAttachment
                 on FormAnswerRowAttachment.FA_ID = @answerId
                and FormAnswerRowAttachment.FQ_ID = FormRows.FQ_ID
          where FormRows.FRM_ID = @formId";

        private const string InsertTemporaryFormAnswerItemAttachmentStatement =
        @"
         insert into TemporaryFormAnswerItemAttachment (
            AttachmentInternalId,
            AnswerInternalId,
            QuestionId,
            SequenceNo,
            StorageFileName,
            PhotoUploaded,
            PhotoCreatedAt)
         values (
            @attachmentId,
            @answerId,
            @questionId,
            @sequenceNo,
            @storageFileName,
            @photoUploaded,
            @photoCreatedAt)";

        private const string InsertTemporaryFormAnswerItemAttachmentTagStatement =
        @"
         insert into TemporaryFormAnswerItemAttachmentTag (
            AttachmentInternalId,
            QuestionId,
            AnswerInternalId,
            QuestionTagId)
         values (
            @attachmentId,
            @questionId,
            @answerId,
            @tagId)";

        private const string UpdateTemporaryFormAnswerSignatureStatement =
        @"
         update TemporaryFormAnswer 
            set Signature = @signature
          where AnswerInternalId = @guId";

        private const string UpdateTemporaryFormAnswerItemStatement =
        @"
         update TemporaryFormAnswerItem 
            set Answer = @answer,
                PhotoUploaded = @photoUploaded,
                PhotoCreatedAt = @photoCreatedAt
          where AnswerInternalId = @guId
            and QuestionId = @questionId";

        private const string DeleteTemporaryFormAnswerStatement =
        @"
         delete from TemporaryFormAnswer
         where TemporaryFormAnswer.AnswerInternalId = @guId ";

        private const string DeleteTemporaryFormAnswerItemStatement =
        @"
         delete from TemporaryFormAnswerItem
         where TemporaryFormAnswerItem.AnswerInternalId = @guId ";

        private const string DeleteTemporaryFormAnswerItemAttachmentStatement =
        @"
         delete from TemporaryFormAnswerItemAttachment
         where TemporaryFormAnswerItemAttachment.AnswerInternalId = @guId ";

        private const string DeleteTemporaryFormAnswerItemTagStatement =
        @"
         delete from TemporaryFormAnswerItemTag
         where TemporaryFormAnswerItemTag.AnswerInternalId = @guId ";

        private const string DeleteTemporaryFormAnswerItemAttachmentTagStatement =
        @"
         delete from TemporaryFormAnswerItemAttachmentTag
         where TemporaryFormAnswerItemAttachmentTag.AnswerInternalId = @guId ";

        /// <summary>
        /// Removes attachment tags for one question whose attachment id is no longer among that
        /// question's attachments. If attachments 5 and 7 had tags and only 7 remains, the tags of
        /// 5 go. If no attachments remain, NOT IN over an empty set is true, so every attachment
        /// tag of the question goes.
        /// </summary>
        private const string DeleteTemporaryFormAnswerItemAttachmentTagWithoutPairInItemAttachmnetStatement =
        @"
         delete from TemporaryFormAnswerItemAttachmentTag
         where TemporaryFormAnswerItemAttachmentTag.AnswerInternalId = @guId 
             and TemporaryFormAnswerItemAttachmentTag.QuestionId = @questionId
             and TemporaryFormAnswerItemAttachmentTag.AttachmentInternalId not in (
                select TemporaryFormAnswerItemAttachment.AttachmentInternalId
                from TemporaryFormAnswerItemAttachment
                where TemporaryFormAnswerItemAttachment.AnswerInternalId = @guId 
                and TemporaryFormAnswerItemAttachment.QuestionId = @questionId
                )";

        private const string OnlyAttachmentNotInInternalIdsStatement =
        @"
         and TemporaryFormAnswerItemAttachment.AttachmentInternalId not in (@attachmentInternalIds)";

        private const string UpdateTemporaryFormAnswerAnswerInternalIdStatement =
        @"
         update TemporaryFormAnswer 
            set AnswerInternalId = @newAnswerId
          where AnswerInternalId = @oldAnswerId";

        private const string UpdateTemporaryFormAnswerAnswerItemInternalIdStatement =
        @"
         update TemporaryFormAnswerItem 
            set AnswerInternalId = @newAnswerId
          where AnswerInternalId = @oldAnswerId";

        private const string UpdateTemporaryFormAnswerItemAttachmentInternalIdStatement =
        @"
         update TemporaryFormAnswerItemAttachment 
            set AnswerInternalId = @newAnswerId
          where AnswerInternalId = @oldAnswerId";

        private const string UpdateTemporaryFormAnswerItemTagStatement =
        @"
         update TemporaryFormAnswerItemTag 
            set AnswerInternalId = @newAnswerId
          where AnswerInternalId = @oldAnswerId";

        private const string UpdateTemporaryFormAnswerItemAttachmentTagStatement =
        @"
         update TemporaryFormAnswerItemAttachmentTag 
            set AnswerInternalId = @newAnswerId
          where AnswerInternalId = @oldAnswerId";

        /// <summary>
        /// Filter fragments appended with string.Concat to the delete statements; each starts with
        /// "and", so it only works after a statement that already ends in a where clause.
        /// </summary>
        private const string OnlyQuestionIDStatement =
        @"
         and QuestionId = @questionId";

        private const string OnlyAttachmentIDStatement =
        @"
         and AttachmentInternalId = @attachmentInternalId";
        #endregion
        /// <summary>
        /// Source of the temporary and saved answer ids, the signature and the form definition; it
        /// is read on each call, so a changed TemporaryAnswerInternalId changes which rows later
        /// calls touch.
        /// </summary>
        private readonly FormAnswer _formAnswer;
        
        internal FormTemporaryRepository(FormAnswer formAnswer)
        {
            _formAnswer = formAnswer;
        }

        /// <summary>
        /// Builds the working copy from scratch. Clearing first means calling this again for the
        /// same temporary id replaces the rows instead of adding a second set.
        /// </summary>
        internal void InitTemporaryTables(Customer customer, Activity activityOwner, User userOwner)
        {
            DeleteTemporaryAnswer();

            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerStatement, false,
                new DbStringParameter("@answerId", _formAnswer.TemporaryAnswerInternalId),
                new DbBlobParamter("@signature", _formAnswer.Signature),
                new DbIntParameter("@formId", _formAnswer.FormDefinition.FormDefinitionInternalId),
                new DbIntParameter("@customerId", customer?.CustomerInternalId),
                new DbIntParameter("@activityId", activityOwner?.ActivityInternalId),
                new DbIntParameter("@userId", userOwner?.UserInternalId)
                );
            // Items are seeded right after the header; UpdateAnswerItem only updates existing
            // items and never inserts, so a question with no item row here cannot get an answer
            // later.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerItemStatement, false,
                new DbStringParameter("@answerId", _formAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("@formId", _formAnswer.FormDefinition.FormDefinitionInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerItemAttachmentFromFormAnswerRowAttachmentStatement, false,
                new DbStringParameter("@answerId", _formAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("@formId", _formAnswer.FormDefinition.FormDefinitionInternalId)
                );

            // Tags are copied last, after the items and attachments they describe.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitializeTemporaryFormAnswerItemTagStatement, false,
                new DbStringParameter("@answerId", _formAnswer.TemporaryAnswerInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InitializeTemporaryFormAnswerItemAttachmentTagStatement, false,
                new DbStringParameter("@answerId", _formAnswer.TemporaryAnswerInternalId)
                );
        }

        /// <summary>
        /// Overwrites only the signature blob of the existing header row; if InitTemporaryTables
        /// has not run for this id, no row matches and nothing changes.
        /// </summary>
        internal void UpdateAnswerSignature()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerSignatureStatement, false,
                new DbBlobParamter("@signature", _formAnswer.Signature),
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
        }

        /// <summary>
        /// Writes one question's answer text and photo flags into its item row, matched by
        /// temporary id and question id.
        /// </summary>
        internal void UpdateAnswerItem(FormQuestion formQuestion)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerItemStatement, false,
                new DbStringParameter("@answer", formQuestion.AnswerData),
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("@questionId", formQuestion.QuestionInternalId),
                new DbBoolParamter("@photoUploaded", formQuestion.PhotoUploaded),
                new DbDateTimeParameter("photoCreatedAt", formQuestion.PhotoCreationDate)
                );
            // A photo question with no answer means its photo was cleared, so its tags are removed
            // as well; other question types keep their tags when their answer is null.
            if (formQuestion is PhotoFormQuestion && formQuestion.AnswerData == null)
            {
                // With no temporary id, the saved id's text is used instead: a null
                // TemporaryAnswerInternalId and an AnswerInternalId of 42 target rows keyed "42".
                string answerGGUID = _formAnswer.TemporaryAnswerInternalId ?? _formAnswer.AnswerInternalId.ToString();
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    string.Concat(DeleteTemporaryFormAnswerItemTagStatement, OnlyQuestionIDStatement), true,
                    new DbStringParameter("@guId", answerGGUID),
                    new DbIntParameter("@questionId", formQuestion.QuestionInternalId));

            }
        }

        /// <summary>
        /// Replaces the whole tag set of one question: old tags are deleted, then one row is
        /// inserted per tag. An empty sequence just clears the question's tags, and a tag listed
        /// twice is inserted twice.
        /// </summary>
        internal void UpdateTemporaryAnswerTags(FormQuestion formQuestion, IEnumerable<FormQuestionTag> tags)
        {
            // Runs the delete and the inserts inside ExecuteWithinTransaction, so the clear and
            // the refill are issued as one block.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                string answerGGUID = (_formAnswer.TemporaryAnswerInternalId ?? _formAnswer.AnswerInternalId.ToString());

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    string.Concat(DeleteTemporaryFormAnswerItemTagStatement, OnlyQuestionIDStatement), true,
                    new DbStringParameter("@guId", answerGGUID),
                    new DbIntParameter("@questionId", formQuestion.QuestionInternalId));

                foreach (var tag in tags)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerItemTagStatement, true,
                        new DbStringParameter("@answerId", answerGGUID),
                        new DbIntParameter("@questionId", formQuestion.QuestionInternalId),
                        new DbIntParameter("@tagId", tag.TagId));
                }
            });
        }
        /// <summary>
        /// Rewrites all attachments of one multi-photo question from the question's current answer
        /// list, then drops tags for attachments no longer in it. The question must be a
        /// MultiPhotoFormQuestion, or the cast throws.
        /// </summary>
        internal void UpdateAnswerItemAttachments(FormQuestion formQuestion, User userOwner)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                var attachments = ((MultiPhotoFormQuestion)formQuestion).GetAnswer();
                

                string answerGGUID = (_formAnswer.TemporaryAnswerInternalId ?? _formAnswer.AnswerInternalId.ToString());

                // All attachment rows for the question are deleted before reinserting, so removed
                // photos disappear and kept photos are written again with fresh sequence numbers.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    string.Concat(DeleteTemporaryFormAnswerItemAttachmentStatement, OnlyQuestionIDStatement), true,
                    new DbStringParameter("@guId", answerGGUID),
                    new DbIntParameter("@questionId", formQuestion.QuestionInternalId));

                // Sequence numbers restart at 1 in list order on every call: three photos get 1, 2
                // and 3 whatever numbers they had before.
                int sequenceNo = 0;
                // The device lookup and id generator are only needed for an empty list's opposite
                // case, so userOwner is read only when at least one attachment exists.
                if (attachments.Any())
                {
                    var deviceId = userOwner.Device;
                    var generatator = new DatabaseIdGenerator(deviceId);
                    foreach (var attachment in attachments)
                    {
                        sequenceNo++;
                        attachment.SeqNo = sequenceNo;
                        // A photo that already has an id keeps it, which keeps its attachment tags
                        // paired; only a new photo gets an id from the generator, and the id is
                        // written back onto the attachment object.
                        attachment.InternalId = attachment.InternalId ?? generatator.GenerateMaxPlusOneId(DatabaseTable.TemporaryFormAnswerItemAttachment);
                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerItemAttachmentStatement, true,
                            new DbIntParameter("@attachmentId", attachment.InternalId),
                            new DbStringParameter("@storageFileName", attachment.FileName),
                            new DbStringParameter("@answerId", answerGGUID),
                            new DbIntParameter("@questionId", formQuestion.QuestionInternalId),
                            new DbIntParameter("@sequenceNo", attachment.SeqNo),
                            new DbBoolParamter("@photoUploaded", attachment.Uploaded),
                            new DbDateTimeParameter("@photoCreatedAt", attachment.Created)
                        );
                    }
                }

                // Runs after the reinsertion so that tags are kept for every attachment id written
                // above and dropped for the rest.
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerItemAttachmentTagWithoutPairInItemAttachmnetStatement, true,
                        new DbStringParameter("@guId", answerGGUID),
                        new DbIntParameter("@questionId", formQuestion.QuestionInternalId));
            });
        }
        /// <summary>
        /// Replaces the tag set of one attachment of one question: tags for that answer, question
        /// and attachment are deleted, then one row per tag is inserted, all inside
        /// ExecuteWithinTransaction. An empty list leaves the attachment untagged.
        /// </summary>
        internal void UpdateAnswerItemAttachmentsTags(
            FormQuestion formQuestion,
            FormAnswerRowAttachment attachment,
            List<FormQuestionTag> tags)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                string answerGGUID = (_formAnswer.TemporaryAnswerInternalId ?? _formAnswer.AnswerInternalId.ToString());

                // The three filters together give "where AnswerInternalId = @guId and QuestionId =
                // @questionId and AttachmentInternalId = @attachmentInternalId", so tags of other
                // attachments of the same question stay.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    string.Concat(DeleteTemporaryFormAnswerItemAttachmentTagStatement, OnlyQuestionIDStatement, OnlyAttachmentIDStatement), true,
                    new DbStringParameter("@guId", answerGGUID),
                    new DbIntParameter("@questionId", formQuestion.QuestionInternalId),
                    new DbIntParameter("@attachmentInternalId", attachment.InternalId));

                foreach (var tag in tags)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryFormAnswerItemAttachmentTagStatement, true,
                        new DbIntParameter("@attachmentId", attachment.InternalId),
                        new DbIntParameter("@questionId", formQuestion.QuestionInternalId),
                        new DbStringParameter("@answerId", answerGGUID),
                        new DbIntParameter("@tagId", tag.TagId));
                }

            });
        }

        /// <summary>
        /// Moves every row of the working copy from one answer id to another by updating the key in
        /// all five temporary tables, header first. The statements run one after another with no
        /// transaction wrapper of their own.
        /// </summary>
        internal void UpdateTemporaryFormAnswerInternalId(string newTemporaryAnswerId, string oldTemporaryAnswerId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerAnswerInternalIdStatement, true,
                new DbStringParameter("@newAnswerId", newTemporaryAnswerId),
                new DbStringParameter("@oldAnswerId", oldTemporaryAnswerId)
            );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerAnswerItemInternalIdStatement, true,
                new DbStringParameter("@newAnswerId", newTemporaryAnswerId),
                new DbStringParameter("@oldAnswerId", oldTemporaryAnswerId)
            );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerItemAttachmentInternalIdStatement, true,
                new DbStringParameter("@newAnswerId", newTemporaryAnswerId),
                new DbStringParameter("@oldAnswerId", oldTemporaryAnswerId)
            );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerItemTagStatement, true,
                new DbStringParameter("@newAnswerId", newTemporaryAnswerId),
                new DbStringParameter("@oldAnswerId", oldTemporaryAnswerId)
            );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryFormAnswerItemAttachmentTagStatement, true,
                new DbStringParameter("@newAnswerId", newTemporaryAnswerId),
                new DbStringParameter("@oldAnswerId", oldTemporaryAnswerId)
            );
        }

        /// <summary>
        /// Clears the working copy for the current temporary id in all five tables, removing the
        /// child rows before the header row.
        /// </summary>
        private void DeleteTemporaryAnswer()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerItemAttachmentStatement, true,
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerItemStatement, true,
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerItemTagStatement, true,
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerItemAttachmentTagStatement, true,
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryFormAnswerStatement, true,
                new DbStringParameter("@guId", _formAnswer.TemporaryAnswerInternalId)
                );
        }
    }
}
