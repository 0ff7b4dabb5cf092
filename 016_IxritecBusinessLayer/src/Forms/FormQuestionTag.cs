/*
 * Loads the text of one tag defined for a form question by running a single-row query on
 * FormQuestionTag, keyed by the question id and tag id pair. The constructor keeps both ids as
 * given and copies FQT_Tag into Tag. It throws RecordNotFoundException when no row matches, so
 * every instance has had its row found.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormQuestionTag
    {
        internal FormQuestionTag(int formQuestionId, int tagId)
        {
            QuestionId = formQuestionId;
            TagId = tagId;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TagsStatement,
                       cacheCommand: true,
                       parameters: new DbParameter[]
                       {
                           new DbIntParameter("formQuestionId", formQuestionId),
                           new DbIntParameter("tagId", tagId)
                       }))
            {
                // A null row means the pair has no record. Throwing here stops an object with an
                // unread Tag from leaving the constructor.
                if (dataReaderRow == null)
                {
                    throw new Infrastructure.RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Tag = dataReaderRow.GetStringValue("FQT_Tag");
        }

        private const string TagsStatement = @"
            select FQT_Tag 
                from FormQuestionTag 
            where FQ_ID = @formQuestionId
                AND FQT_ID = @tagId";

        public int QuestionId { get; }

        public int TagId { get; }

        public string Tag { get; private set; }
    }
}
