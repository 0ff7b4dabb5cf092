/*
 * Event data reporting that a monitoring question became available or unavailable; the constructor
 * is internal and both values are set once, readable but not publicly settable.
 */
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class MonitoringQuestionAvailabilityChangedEventArgs
    {
        internal MonitoringQuestionAvailabilityChangedEventArgs(MonitoringQuestion question, bool available)
        {
            MonitoringQuestion = question;
            Available = available;
        }

        public MonitoringQuestion MonitoringQuestion { get; private set; }

        public bool Available { get; private set; }
    }
}
