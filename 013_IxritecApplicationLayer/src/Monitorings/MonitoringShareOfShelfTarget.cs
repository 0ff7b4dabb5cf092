/*
 * Copies a business-layer share-of-shelf target into application-layer values that cannot be
 * changed from outside, translating its comparison operator into the application enum. The
 * exception subclass also keeps the business object. It uses that object to look up the user
 * action for the exception, running the lookup through the custom task scheduler and wrapping the
 * result as a codelist item.
 */
using System.Threading.Tasks;
using BL = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class MonitoringShareOfShelfTarget
    {
        internal MonitoringShareOfShelfTarget(BL.Monitorings.ShareOfShelfMonitoringTarget shareOfShelfMonitoringTarget)
        {
            TargetDescription = shareOfShelfMonitoringTarget.TargetDescription;
            TargetValue = shareOfShelfMonitoringTarget.TargetValue;
            // Only the two known operators are mapped; any other value leaves TargetOperator at
            // its enum default.
            switch (shareOfShelfMonitoringTarget.TargetOperator)
            {
                case BusinessLayer.Monitorings.MonitoringTargetOperator.MoreOrEqual: TargetOperator = MonitoringTargetOperator.MoreOrEqual; break;
                case BusinessLayer.Monitorings.MonitoringTargetOperator.LessOrEqual: TargetOperator = MonitoringTargetOperator.LessOrEqual; break;
                default: break;
            }
            IsException = shareOfShelfMonitoringTarget.IsException;
        }

        public string TargetDescription { get; private set; }

        public decimal TargetValue { get; private set; }

        public MonitoringTargetOperator TargetOperator { get; private set; }

        public bool IsException { get; private set; }


    }

    public class MonitoringShareOfShelfTargetException : MonitoringShareOfShelfTarget
    {
        private readonly BL.Monitorings.ShareOfShelfMonitoringTargetException _shareOfShelfMonitoringTargetException;

        internal MonitoringShareOfShelfTargetException(BL.Monitorings.ShareOfShelfMonitoringTargetException shareOfShelfMonitoringTargetException) : base(shareOfShelfMonitoringTargetException)
        {
            _shareOfShelfMonitoringTargetException = shareOfShelfMonitoringTargetException;
        }

        internal BL.Monitorings.ShareOfShelfMonitoringTargetException BlShareOfShelfMonitoringTargetException
        {
            get { return _shareOfShelfMonitoringTargetException; }
        }

        public async Task<Codelists.CodelistItem> GetUserActionAsync()
        {
            Codelists.CodelistItem result = null;
            // The lookup runs inside the scheduled delegate and writes result through the closure,
            // so result is read only after the await finishes.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    var blUserAction = _shareOfShelfMonitoringTargetException.GetUserAction();
                    // When there is no user action, the method returns null rather than an empty
                    // item.
                    if (blUserAction != null)
                    {
                        result = new Codelists.CodelistItem(blUserAction);
                    }
                });
            return result;
        }
    }

}
