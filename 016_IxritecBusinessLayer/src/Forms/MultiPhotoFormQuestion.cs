/*
 * Holds a list of photo attachments for a question that must allow multiple attachments; otherwise
 * construction fails. The constructor reads attachment rows from the temporary attachment table
 * while the answer is open for edit, and from the stored FormAnswerRowAttachment table otherwise.
 * SetAnswer replaces the list and copies the first attachment's upload flag, creation date and
 * file name into the single-value fields. It then refreshes children, recalculates dependent
 * questions and pushes the attachments to temporary storage. Tags for each attachment are read
 * through FormQuestionTagsCollection and written through UpdateTemporaryAnswerAttachmentsTags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    public class MultiPhotoFormQuestion : TaggableFormQuestion
    {
        internal MultiPhotoFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            // A null AllowMultipleAttachment is treated the same as false.
            if (!AllowMultipleAttachment.HasValue || !AllowMultipleAttachment.Value)
            {
                throw new InvalidOperationException();
            }

            _formQuestionInternalId = formQuestionInternalId;
            _formAnswer = formAnswer;

            if (_listPhotoAnswerData == null)
            {
                _listPhotoAnswerData = new List<FormAnswerRowAttachment>();

                // Open answers read the working copy keyed by the string temporary id, and closed
                // ones read the saved rows keyed by the numeric answer id. Both queries alias
                // their columns to the same names, so one reader mapping serves both.
                string statement = FormAnswerRowAttachmentStatement;

                if (!_formAnswer.IsOpenForEdit)
                {
                    statement = ReadonlyFormAnswerRowAttachmentStatement;
                }

                using (var dataReader = DatabaseContext.Current.Database.ExecuteQuery(statement,
                    cacheCommand: false,
                    parameters: new DbParameter[] {
                        new DbIntParameter("answerInternalId", formAnswer.AnswerInternalId),
                        new DbStringParameter("temporaryAnswerInternalId", formAnswer.TemporaryAnswerInternalId),
                        new DbIntParameter("formQuestionInternalId", formQuestionInternalId)
                    }))
                {
                    foreach (var readerRow in dataReader)
                    {
                        _listPhotoAnswerData.Add(CreatePhotoAnswerDataFromDataReader(readerRow));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. RemoveAnswer empties this same list.
        /// </summary>
        public IEnumerable<FormAnswerRowAttachment> GetAnswer()
        {
            return _listPhotoAnswerData;
        }

        /// <summary>
        /// The list passed in is kept as is, not copied, so later changes by the caller change the
        /// answer. Null becomes an empty list, which leaves the upload flag, date and AnswerData
        /// null.
        /// </summary>
        public void SetAnswer(List<FormAnswerRowAttachment> photoAnswerData)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (photoAnswerData == null)
            {
                _listPhotoAnswerData = new List<FormAnswerRowAttachment>();
            }
            else
            {
                _listPhotoAnswerData = photoAnswerData;
            }


            // Only the first attachment feeds the single-photo fields. For a list [p1, p2],
            // AnswerData becomes p1's file name.
            var attachment = _listPhotoAnswerData.FirstOrDefault();
            PhotoUploaded = attachment?.Uploaded;
            PhotoCreationDate = attachment?.Created;
            AnswerData = attachment?.FileName;

            if (HasChildren)
            {
                FormQuestionRepository.RefreshChildrens(this);
            }

            RecalculateDependentQuestions();
            UpdateTemporaryAnswerAttachments();
        }

        public override FormQuestionType Type => FormQuestionType.Photo;

        public FormAvailableAt GetFormAvailableAtForFileName()
        {
            return FormAvailableAtToDbValueConverter.Convert(_formAvailableAt);
        }

        /// <summary>
        /// Clears the single-value fields and empties the list in place. Dependent questions then
        /// recalculate, and the empty attachment set is written to temporary storage.
        /// </summary>
        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            PhotoUploaded = null;
            PhotoCreationDate = null;
            AnswerData = null;

            _listPhotoAnswerData.RemoveAll(_ => true);

            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswerAttachments();
        }

        /// <summary>
        /// attachment.InternalId is read with .Value, so it must have a value. The collection picks
        /// the temporary or stored tag table from the answer's TemporaryAnswerInternalId and is
        /// loaded before it is returned.
        /// </summary>
        public FormQuestionTagsCollection GetTagsForAttachmentCollection(FormAnswerRowAttachment attachment)
        {
            var collection = new FormQuestionTagsCollection(_formQuestionInternalId, _formAnswer, attachment.InternalId.Value);
            collection.LoadItems();
            return collection;
        }

        /// <summary>
        /// Refuses changes on a read-only question before handing the attachment and its tag list
        /// to temporary storage.
        /// </summary>
        public void SetTagsForAttachment(FormAnswerRowAttachment attachment, List<FormQuestionTag> tags)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            UpdateTemporaryAnswerAttachmentsTags(attachment, tags);
        }

        /// <summary>
        /// AttachmentInternalId and SeqNo are read with .Value, so those columns are expected to be
        /// non-null. Uploaded and Created are passed through without .Value.
        /// </summary>
        private FormAnswerRowAttachment CreatePhotoAnswerDataFromDataReader(DbDataReaderData readerRow)
        {
            return new FormAnswerRowAttachment(
                internalId: readerRow.GetIntValue("AttachmentInternalId").Value,
                seqNo: readerRow.GetIntValue("SeqNo").Value,
                fileName: readerRow.GetStringValue("FileName"),
                uploaded: readerRow.GetBoolValue("Uploaded"),
                created: readerRow.GetDateTimeValue("Created"));
        }

        private const string FormAnswerRowAttachmentStatement = @"
        select TemporaryFormAnswerItemAttachment.AttachmentInternalId as AttachmentInternalId,
                TemporaryFormAnswerItemAttachment.SequenceNo as SeqNo,
                TemporaryFormAnswerItemAttachment.StorageFileName as FileName,
                TemporaryFormAnswerItemAttachment.PhotoUploaded as Uploaded,
                TemporaryFormAnswerItemAttachment.PhotoCreatedAt as Created
        from TemporaryFormAnswerItemAttachment 
        where TemporaryFormAnswerItemAttachment.AnswerInternalId = @temporaryAnswerInternalId
            and TemporaryFormAnswerItemAttachment.QuestionId = @formQuestionInternalId";

        private const string ReadonlyFormAnswerRowAttachmentStatement = @"
        select FormAnswerRowAttachment.FARA_ID as AttachmentInternalId,
                FormAnswerRowAttachment.FARA_SeqNo as SeqNo,
                FormAnswerRowAttachment.FARA_StorageFileName as FileName,
                FormAnswerRowAttachment.FARA_Uploaded as Uploaded,
                FormAnswerRowAttachment.FARA_CreatedAt as Created
        from FormAnswerRowAttachment 
        where FormAnswerRowAttachment.FA_ID = @answerInternalId
            and FormAnswerRowAttachment.FQ_ID = @formQuestionInternalId";

        private List<FormAnswerRowAttachment> _listPhotoAnswerData = null;
        private readonly int _formQuestionInternalId;
        private readonly FormAnswer _formAnswer;
    }
}
