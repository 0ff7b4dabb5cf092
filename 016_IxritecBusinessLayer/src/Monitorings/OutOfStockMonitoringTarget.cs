/*
 * Holds an immutable target for an out-of-stock question: a description, a target value and an
 * optional current value, compared with the fixed LessOrEqual operator. IsException is false here,
 * and the exception subclass returns true.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class OutOfStockMonitoringTarget
    {
        internal OutOfStockMonitoringTarget(OutOfStockMonitoringQuestion outOfStockMonitoringQuestion,
            string targetDescription, decimal targetValue, decimal? currentValue)
        {
            OutOfStockMonitoringQuestion = outOfStockMonitoringQuestion;
            TargetDescription = targetDescription;
            TargetValue = targetValue;
            CurrentValue = currentValue;
        }

        public string TargetDescription { get; private set; }

        public decimal TargetValue { get; private set; }

        public MonitoringTargetOperator TargetOperator
        {
            get { return MonitoringTargetOperator.LessOrEqual; }
        }

        /// <summary>
        /// Null when no current value was supplied. TargetValue, by contrast, is always set.
        /// </summary>
        public decimal? CurrentValue { get; private set; }

        public virtual bool IsException
        {
            get { return false; }
        }

        internal OutOfStockMonitoringQuestion OutOfStockMonitoringQuestion { get; private set; }
    }
}
