/*
 * Reports a finished monitoring import: its result, the count of processed products, and the
 * questions that were not imported, which starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    public class MonitoringImportFinishedEventArgs
    {
        internal MonitoringImportFinishedEventArgs(MonitoringImportResult result)
        {
            Result = result;
            NotImportedQuestions = new List<NotImportedQuestion>();
        }

        public MonitoringImportResult Result { get; private set; }

        public int ProcessedProduct { get; internal set; }
        public IEnumerable<NotImportedQuestion> NotImportedQuestions { get; internal set; }
    }
}
