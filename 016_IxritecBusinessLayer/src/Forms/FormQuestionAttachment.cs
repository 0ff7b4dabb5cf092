/*
 * Represents one attachment of a form question. It can be built from a stored file name alone, or
 * loaded from the FormQuestionAttachment table by question id and attachment id. The internal
 * constructor runs a single-row query and throws RecordNotFoundException when no row matches. It
 * then copies the row's id, storage file name and display name into the properties.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Вложение для вопроса формы
    /// </summary>
    public class FormQuestionAttachment
    {
        /// <summary>
        /// Only FileName is set here; InternalId and Name stay null, so the object is not tied to
        /// any database row.
        /// </summary>
        public FormQuestionAttachment(string blobFileName)
        {
            FileName = blobFileName;
        }

        internal FormQuestionAttachment(FormQuestion formQuestion, int formQuestionAttachmentInternalId)
        {
            using (var datareader = DatabaseContext.Current.Database.ExecuteQueryTopOne(FormQuestionAttachmentStatement,
                true,
                new DbIntParameter("questionInternalId", formQuestion.QuestionInternalId),
                new DbIntParameter("formQuestionAttachmentInternalId", formQuestionAttachmentInternalId)))
            {
                // A null reader means no row matched both ids.
                if (datareader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(datareader);
            }
        }

        public int? InternalId { get; internal set; }

        public string FileName { get; internal set; }

        public string Name { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            InternalId = dataReaderRow.GetIntValue("InternalId");
            FileName = dataReaderRow.GetStringValue("FileName", true);
            Name = dataReaderRow.GetStringValue("Name", true);
        }

        /// <summary>
        /// Filtering on FQ_ID as well as FQA_ID means an attachment id that belongs to another
        /// question finds no row and so raises RecordNotFoundException.
        /// </summary>
        private const string FormQuestionAttachmentStatement = @"
         select FormQuestionAttachment.FQA_ID as InternalId,
                FormQuestionAttachment.FQA_Attachment_StorageFileName as FileName,
                FormQuestionAttachment.FQA_AttachmentName as Name
           from FormQuestionAttachment
          where FormQuestionAttachment.FQ_ID = @questionInternalId
            and FormQuestionAttachment.FQA_ID = @formQuestionAttachmentInternalId";
    }
}
