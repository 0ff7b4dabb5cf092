using System;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Model of monitoring question historical answer info.
    /// </summary>
    public class HistoricalAnswerInfo<T>
    {
        /// <summary>
        /// Item1 is the date of the answer and Item2 is the value. The tuple is not checked for
        /// null, so a null tuple fails only when a property is read.
        /// </summary>
        private readonly Tuple<DateTime, T> _answerInfor;

        /// <summary>
        /// Constructor for creating new HistoricalAnswerInfo.
        /// </summary>
        /// <param name="answerInfo">Answer info</param>
        internal HistoricalAnswerInfo(Tuple<DateTime, T> answerInfo)
        {
            // The tuple is stored as given. Tuple is immutable, so the date and value cannot
            // change after construction.
            _answerInfor = answerInfo;
        }

        /// <summary>
        /// Gets Historical answer date
        /// </summary>
        public DateTime Date
        {
            get { return _answerInfor.Item1; }
        }

        /// <summary>
        /// Gets historical  answer
        /// </summary>
        public T HistoricalAnswer
        {
            get { return _answerInfor.Item2; }
        }
    }
}
