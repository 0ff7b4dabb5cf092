using BlSortingType = Ixritec.BusinessLayer.Infrastructure.SortingDirection;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Presents presentation monitoring question sorting
    /// </summary>
    public class MonitoringQuestionSorting
    {
        /// <summary>
        /// Pairs one question with a direction, so a list of these can describe a sort over several
        /// questions.
        /// </summary>
        readonly MonitoringQuestion _question;
        readonly BlSortingType _sorting;

        /// <summary>
        /// Constructor for modeling the monitoring question soprting
        /// </summary>
        /// <param name="sorting">Sorting type</param>
        /// <param name="question">Monitoring question to sort</param>
        public MonitoringQuestionSorting(BlSortingType sorting, MonitoringQuestion question)
        {
            // Neither value is checked. A null question is stored as given.
            _sorting = sorting;
            _question = question;
        }

        /// <summary>
        /// Gets monitoring question to sort
        /// </summary>
        public MonitoringQuestion Question { get { return _question; } }

        /// <summary>
        /// Gets sorting type for monitoring question
        /// </summary>
        public BlSortingType SortingType { get { return _sorting; } }
    }
}
