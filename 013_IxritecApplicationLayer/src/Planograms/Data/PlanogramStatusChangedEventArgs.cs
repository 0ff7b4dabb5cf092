/*
 * Carries the new PlanogramStatus that Planogram passes to StatusChanged handlers.
 */
namespace Ixritec.ApplicationLayer.Planograms.Data
{
    public class PlanogramStatusChangedEventArgs
    {
        private readonly PlanogramStatus _status;

        public PlanogramStatusChangedEventArgs(PlanogramStatus status)
        {
            _status = status;
        }

        public PlanogramStatus Status => _status;
    }
}
