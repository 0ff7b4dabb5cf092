/*
 * Holds a single MonitoringAnsId set at construction; unlike SceneSentEventArgs it does not derive
 * from EventArgs.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal class SessionSenEventArgs
    {

        internal SessionSenEventArgs(int monitoringAnsId)
        {
            MonitoringAnsId = monitoringAnsId;
        }

        internal int MonitoringAnsId { get; private set; }
    }
}
