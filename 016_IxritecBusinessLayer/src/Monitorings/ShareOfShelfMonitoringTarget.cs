/*
 * Holds an immutable target for a share-of-shelf category question: a description, a target value
 * and an optional current value, compared with the fixed MoreOrEqual operator. IsException is
 * false here, and the exception subclass returns true.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class ShareOfShelfMonitoringTarget
    {
        internal ShareOfShelfMonitoringTarget(ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion,
            string targetDescription, decimal targetValue, decimal? currentValue)
        {
            ShareOfShelfMonitoringCategoryQuestion = shareOfShelfMonitoringCategoryQuestion;
            TargetDescription = targetDescription;
            TargetValue = targetValue;
            CurrentValue = currentValue;
        }

        public string TargetDescription { get; private set; }

        public decimal TargetValue { get; private set; }

        public MonitoringTargetOperator TargetOperator
        {
            get { return MonitoringTargetOperator.MoreOrEqual; }
        }

        /// <summary>
        /// Null when no current value was supplied. TargetValue, by contrast, is always set.
        /// </summary>
        public decimal? CurrentValue { get; private set; }

        public virtual bool IsException
        {
            get { return false; }
        }

        internal ShareOfShelfMonitoringCategoryQuestion ShareOfShelfMonitoringCategoryQuestion { get; private set; }
    }
}
