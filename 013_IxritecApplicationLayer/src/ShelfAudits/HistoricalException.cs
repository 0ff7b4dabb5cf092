using System;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    /// <summary>
    /// Number of exceptions recorded at one past shelf audit, used for history.
    /// </summary>
    public class HistoricalException
    {
        internal HistoricalException(DateTime date, int count)
        {
            Date = date;
            Count = count;
        }

        /// <summary>
        /// Date of the shelf audit
        /// </summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Count of exceptions found at the shelf audit
        /// </summary>
        public int Count { get; private set; }
    }
}
