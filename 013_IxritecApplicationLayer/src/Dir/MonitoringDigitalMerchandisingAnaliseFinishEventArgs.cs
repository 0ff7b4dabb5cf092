/*
 * Event data that holds one MonitoringAnswer, set only through the internal constructor, so code
 * outside this assembly can read it but not create it.
 */
using Ixritec.ApplicationLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Dir
{
    public class MonitoringDigitalMerchandisingAnaliseFinishEventArgs
    {
        internal MonitoringDigitalMerchandisingAnaliseFinishEventArgs(MonitoringAnswer monitoringAnswer)
        {
            this.MonitoringAnswer = monitoringAnswer;
        }

        public MonitoringAnswer MonitoringAnswer { get; private set; }
    }
}
