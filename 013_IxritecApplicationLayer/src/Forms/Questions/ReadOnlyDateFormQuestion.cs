/*
 * Read-only view of a date question that passes the nullable date straight through. It counts as
 * filled exactly when the date has a value.
 */
using System;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyDateFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.DateFormQuestion _dateFormQuestion;

        internal ReadOnlyDateFormQuestion(BusinessLayer.Forms.DateFormQuestion dateFormQuestion)
            : base(dateFormQuestion)
        {
            _dateFormQuestion = dateFormQuestion;
        }

        public override bool IsFilled => _dateFormQuestion.Answer.HasValue;

        public DateTime? Answer => _dateFormQuestion.Answer;
    }
}
