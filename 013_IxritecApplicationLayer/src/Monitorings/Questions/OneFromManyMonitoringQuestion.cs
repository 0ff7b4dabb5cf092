using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlOneFromMany = Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation one from many question.
    /// </summary>
    public class OneFromManyMonitoringQuestion : MonitoringQuestion
    {
        /// <summary>
        /// The same instance that the base class holds, kept with its specific type so the option
        /// list can be read without a cast.
        /// </summary>
        private readonly BlOneFromMany _oneFromManyMonitoringQuestion;

        /// <summary>
        /// Constructor for paring BL one from many monitoring question to AL one from many question
        /// </summary>
        /// <param name="oneFromManyMonitoringQuestion">One from many BL monitoring question</param>
        internal OneFromManyMonitoringQuestion(BlOneFromMany oneFromManyMonitoringQuestion)
            : base(oneFromManyMonitoringQuestion)
        {
            _oneFromManyMonitoringQuestion = oneFromManyMonitoringQuestion;
        }

        /// <summary>
        /// Get referenced BL oneFromMany object
        /// </summary>
        internal BlOneFromMany BlOneFromManyMonitoringQuestion { get { return _oneFromManyMonitoringQuestion; } }

        /// <summary>
        /// Gets question options avaliable for current task
        /// </summary>
        public async Task<CollectionPresenter<OneFromManyMonitoringQuestionOption>> GetQuestionOptionsAsync()
        {
            // Each call builds a new list of new option wrappers, so callers never get the same
            // collection twice.
            List<OneFromManyMonitoringQuestionOption> options = new List<OneFromManyMonitoringQuestionOption>();
            // The options are read inside the scheduled work, and the list is only returned after
            // that work has finished.
            await CustomTaskScheduler.Schedule(() =>
                    {
                        foreach (var question in _oneFromManyMonitoringQuestion.QuestionOptions)
                            options.Add(new OneFromManyMonitoringQuestionOption(question));
                    });
            return new CollectionPresenter<OneFromManyMonitoringQuestionOption>(options);
        }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public override bool IsSortable { get { return false; } }

        /// <summary>
        /// Any non-null answer counts as answered.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            var answer = await product.GetAnswerAsync(this);
            return answer != null;
        }
    }
}
