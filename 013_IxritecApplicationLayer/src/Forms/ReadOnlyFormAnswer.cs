/*
 * Read-only form answer that adds an approval status, mapped from the business enum, and an async
 * list of its questions wrapped as read-only questions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms.Questions;

namespace Ixritec.ApplicationLayer.Forms
{
    public class ReadOnlyFormAnswer : FormAnswer
    {
        /// <summary>
        /// A separate reference fixed at construction; ApprovalStatus reads this one, while the
        /// base class and the question loading read BlFormAnswer, which SetBlFormAnswer could
        /// replace.
        /// </summary>
        private readonly BusinessLayer.Forms.FormAnswer _formAnswer;

        internal ReadOnlyFormAnswer(BusinessLayer.Forms.FormAnswer formAnswer, FormDefinition formDefinition)
            : base(formAnswer, formDefinition)
        {
            _formAnswer = formAnswer;
        }

        public FormAnswerApprovalStatus ApprovalStatus
        {
            get { return ConvertBlFormAnswerApprovalStatusToAlFormAnswerApprovalStatus(); }
        }

        /// <summary>
        /// Loads the business questions inside the scheduler and wraps each with
        /// ReadOnlyFormQuestion.Create. Questions for which Create returns null are skipped, so the
        /// presenter can hold fewer items than the business collection.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyFormQuestion>> GetQuestionCollectionAsync()
        {
            var questions = new List<ReadOnlyFormQuestion>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Forms.FormQuestionCollection formQuestions = BlFormAnswer.Questions;
                formQuestions.LoadItems();

                foreach (BusinessLayer.Forms.FormQuestion question in formQuestions)
                {
                    ReadOnlyFormQuestion readonlyFrormQuestion = ReadOnlyFormQuestion.Create(question);

                    if (readonlyFrormQuestion != null)
                    {
                        questions.Add(readonlyFrormQuestion);
                    }
                }
            });

            return new CollectionPresenter<ReadOnlyFormQuestion>(questions);
        }

        /// <summary>
        /// Maps the four known business statuses one to one; any other business value, including
        /// one added later to that enum, becomes NotDetermined.
        /// </summary>
        private FormAnswerApprovalStatus ConvertBlFormAnswerApprovalStatusToAlFormAnswerApprovalStatus()
        {
            FormAnswerApprovalStatus resultValue = FormAnswerApprovalStatus.NotDetermined;

            if (_formAnswer.ApprovalStatus == BusinessLayer.Forms.FormAnswerApprovalStatus.WaitingForApproval)
            {
                resultValue = FormAnswerApprovalStatus.WaitingForApproval;
            }
            else if (_formAnswer.ApprovalStatus == BusinessLayer.Forms.FormAnswerApprovalStatus.Approved)
            {
                resultValue = FormAnswerApprovalStatus.Approved;
            }
            else if (_formAnswer.ApprovalStatus == BusinessLayer.Forms.FormAnswerApprovalStatus.Rejected)
            {
                resultValue = FormAnswerApprovalStatus.Rejected;
            }
            else if (_formAnswer.ApprovalStatus == BusinessLayer.Forms.FormAnswerApprovalStatus.NotApplicable)
            {
                resultValue = FormAnswerApprovalStatus.NotApplicable;
            }
            return resultValue;
        }
    }
}
