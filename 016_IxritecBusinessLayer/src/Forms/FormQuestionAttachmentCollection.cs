/*
 * Gives access to the attachments of one form question, keyed by FQA_ID. The base class gets the
 * key column, the table name, an extra where fragment and its parameter, which together limit the
 * rows to this question. Load builds each item through the attachment's loading constructor.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormQuestionAttachmentCollection : BusinessObjectCollection<int, FormQuestionAttachment>
    {
        /// <summary>
        /// Kept so that Load can pass the owning question on to each loaded attachment.
        /// </summary>
        private readonly FormQuestion _formQuestion;

        internal FormQuestionAttachmentCollection(FormQuestion formQuestion)
            : base("FQA_ID",
                "FormQuestionAttachment",
                OnlyFormQuestionStatement,
                new DbIntParameter("formQuestionId", formQuestion.QuestionInternalId))
        {
            _formQuestion = formQuestion;
        }

        public FormQuestionAttachment GetFormAttachment(int formQuestionAttachmentInternalId)
        {
            return GetObjectByInternalId(formQuestionAttachmentInternalId);
        }

        public FormQuestionAttachment GetFormAttachmentAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Passing the owning question makes the single-row query also check that the attachment
        /// belongs to it.
        /// </summary>
        protected override FormQuestionAttachment Load(int primaryKey)
        {
            return new FormQuestionAttachment(_formQuestion, primaryKey);
        }

        /// <summary>
        /// The fragment begins with "and", so it only works when added to an existing where clause.
        /// </summary>
        private const string OnlyFormQuestionStatement = @"
         and FormQuestionAttachment.FQ_ID = @formQuestionId";
    }
}
