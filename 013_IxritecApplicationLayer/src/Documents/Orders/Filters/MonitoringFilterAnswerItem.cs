/*
 * Groups one historical monitoring answer with its date and the question items offered under it.
 * The monitoring name and internal id are read through the answer's monitoring definition on each
 * access.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    public class MonitoringFilterAnswerItem
    {
        private readonly HistoricalMonitoringAnswer _monitoringAnswer;
        private readonly IEnumerable<MonitoringFilterQuestionItem> _questions;
        private readonly DateTime _date;

        /// <summary>
        /// The question sequence is stored as passed, so readers of Questions enumerate the
        /// caller's sequence.
        /// </summary>
        internal MonitoringFilterAnswerItem(HistoricalMonitoringAnswer monitoringAnswer, IEnumerable<MonitoringFilterQuestionItem> questions, DateTime date)
        {
            _monitoringAnswer = monitoringAnswer;
            _questions = questions;
            _date = date;
        }

        public HistoricalMonitoringAnswer HistoricalMonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }

        public IEnumerable<MonitoringFilterQuestionItem> Questions
        {
            get { return _questions; }
        }

        public DateTime Date
        {
            get { return _date; }
        }

        public string MonitoringName
        {
            get { return _monitoringAnswer.MonitoringDefinition.Name; }
        }

        /// <summary>
        /// The internal id of the answer's monitoring definition rather than of the answer itself.
        /// </summary>
        internal int MonitoringId
        {
            get { return _monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId; }
        }
    }
}
