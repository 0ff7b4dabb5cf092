/*
 * Builds collections of FormQuestionTag objects for one form question on top of
 * BusinessObjectCollection. The base gets either a key column, table and filter clause, or a full
 * SQL statement that returns TagId. The three constructors set the scope: every tag defined for
 * the question, the tags chosen in one answer row, or the tags on one answer attachment. For
 * answers, the temporary tables are read when the FormAnswer has a TemporaryAnswerInternalId, and
 * the stored answer tables are read when it is null. Load turns each tag id into an object with
 * its own single-row query.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormQuestionTagsCollection : BusinessObjectCollection<int, FormQuestionTag>
    {
        /// <summary>
        /// Lists every tag defined for the question. The base gets the key column FQT_ID, the table
        /// name, and an extra filter that starts with "and" and is bound to formQuestionId. Items
        /// are ordered by tag text, ascending.
        /// </summary>
        public FormQuestionTagsCollection(int formQuestionId)
            : base("FQT_ID", "FormQuestionTag", "and FQ_ID = @formQuestionId", new DbParameter[] {
                                                                                                new DbIntParameter("formQuestionId", formQuestionId)
                                                                                            })
        {
            _formQuestionId = formQuestionId;
            SetItemsOrder(new SortingDescription("FormQuestionTag.FQT_Tag", SortingDirection.Ascending));
        }

        /// <summary>
        /// Lists the tags chosen in one answer row. All three parameters are always passed, but
        /// each statement uses only the ones it names. The stored statement reads answerInternalId,
        /// the temporary one reads temporaryAnswerInternalId, and both filter on
        /// formQuestionInternalId.
        /// </summary>
        public FormQuestionTagsCollection(int formQuestionId, FormAnswer formAnswer)
            : base(formAnswer.TemporaryAnswerInternalId == null ? FormAnswerRowTagStatement : TemporaryFormAnswerItemTagStatement,
                new DbParameter[] {
                    new DbIntParameter("answerInternalId", formAnswer.AnswerInternalId),
                    new DbStringParameter("temporaryAnswerInternalId", formAnswer.TemporaryAnswerInternalId),
                    new DbIntParameter("formQuestionInternalId", formQuestionId)
                })
        {
            _formQuestionId = formQuestionId;
        }

        /// <summary>
        /// Makes the same stored-or-temporary choice for one attachment. attachmentId narrows the
        /// rows to that attachment and is matched against FARA_ID for stored answers and
        /// AttachmentInternalId for temporary ones.
        /// </summary>
        public FormQuestionTagsCollection(int formQuestionId, FormAnswer formAnswer, int attachmentInternalId)
            : base(formAnswer.TemporaryAnswerInternalId == null
                ? FormAnswerAttachmentTagStatement
                : TemporaryFormAnsweritemTagStatement,
                new DbParameter[]
                {
                    new DbIntParameter("answerInternalId", formAnswer.AnswerInternalId),
                    new DbStringParameter("temporaryAnswerInternalId", formAnswer.TemporaryAnswerInternalId),
                    new DbIntParameter("formQuestionInternalId", formQuestionId),
                    new DbIntParameter("attachmentId", attachmentInternalId)
                })
        {
            _formQuestionId = formQuestionId;
        }

        /// <summary>
        /// Each item reuses the question id given to the constructor, so the tag lookup stays
        /// within that question. An id with no matching FormQuestionTag row throws
        /// RecordNotFoundException.
        /// </summary>
        protected override FormQuestionTag Load(int fqtId)
        {
            return new FormQuestionTag(_formQuestionId, fqtId);
        }

        private readonly int _formQuestionId;

        #region Statements

        /// <summary>
        /// TagId comes from the answer table, and the left join to FormQuestionTag serves only the
        /// ordering by tag text. A chosen tag with no matching definition row is still returned.
        /// </summary>
        private const string FormAnswerAttachmentTagStatement = @"
         select FormAnswerRowAttachmentTag.FQT_ID as TagId
                
           from FormAnswerRowAttachmentTag
           left join FormQuestionTag
                        on FormQuestionTag.FQ_ID = FormAnswerRowAttachmentTag.FQ_ID
                       and FormQuestionTag.FQT_ID = FormAnswerRowAttachmentTag.FQT_ID
          where FormAnswerRowAttachmentTag.FA_ID = @answerInternalId
            and FormAnswerRowAttachmentTag.FQ_ID = @formQuestionInternalId
            and FormAnswerRowAttachmentTag.FARA_ID = @attachmentId 
          order by FormQuestionTag.FQT_Tag";

        /// <summary>
        /// Temporary counterpart of the attachment statement. Here AnswerInternalId is compared
        /// with the string temporary id and QuestionTagId supplies TagId.
        /// </summary>
        private const string TemporaryFormAnsweritemTagStatement = @"
         select TemporaryFormAnswerItemAttachmentTag.QuestionTagId as TagId
                
           from TemporaryFormAnswerItemAttachmentTag
           left join FormQuestionTag
                        on FormQuestionTag.FQ_ID = TemporaryFormAnswerItemAttachmentTag.QuestionId
                       and FormQuestionTag.FQT_ID = TemporaryFormAnswerItemAttachmentTag.QuestionTagId
           where TemporaryFormAnswerItemAttachmentTag.AnswerInternalId = @temporaryAnswerInternalId
                       and TemporaryFormAnswerItemAttachmentTag.QuestionId = @formQuestionInternalId
                       and TemporaryFormAnswerItemAttachmentTag.AttachmentInternalId = @attachmentId 
          order by FormQuestionTag.FQT_Tag";

        private const string FormAnswerRowTagStatement = @"
         select FormAnswerRowTag.FQT_ID as TagId                
           from FormAnswerRowTag 
           left join FormQuestionTag 
                        on FormQuestionTag.FQ_ID = FormAnswerRowTag.FQ_ID
                       and FormQuestionTag.FQT_ID = FormAnswerRowTag.FQT_ID
          where FormAnswerRowTag.FA_ID = @answerInternalId
            and FormAnswerRowTag.FQ_ID = @formQuestionInternalId 
          order by FormQuestionTag.FQT_Tag";

        private const string TemporaryFormAnswerItemTagStatement = @"
            select TemporaryFormAnswerItemTag.QuestionTagId as TagId 
                
            from TemporaryFormAnswerItemTag
            left join FormQuestionTag
                        on FormQuestionTag.FQ_ID = TemporaryFormAnswerItemTag.QuestionId
                       and FormQuestionTag.FQT_ID = TemporaryFormAnswerItemTag.QuestionTagId
          
            where TemporaryFormAnswerItemTag.AnswerInternalId = @temporaryAnswerInternalId
                       and TemporaryFormAnswerItemTag.QuestionId = @formQuestionInternalId 
            order by FormQuestionTag.FQT_Tag";
        #endregion
    }
}
