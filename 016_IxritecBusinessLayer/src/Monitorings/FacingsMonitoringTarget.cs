/*
 * Describes one facings target for display: its description, the required value, the possibly null
 * current value and the question it belongs to. The comparison is always more-or-equal.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
   public class FacingsMonitoringTarget
   {
      internal FacingsMonitoringTarget(FacingsMonitoringQuestion facingsMonitoringQuestion, string targetDescription, int targetValue, int? currentValue)
      {
         FacingsMonitoringQuestion = facingsMonitoringQuestion;
         TargetDescription = targetDescription;
         TargetValue = targetValue;
         CurrentValue = currentValue;
      }

      public string TargetDescription { get; private set; }

      public int TargetValue { get; private set; }

      public MonitoringTargetOperator TargetOperator => MonitoringTargetOperator.MoreOrEqual;

      public int? CurrentValue { get; private set; }

      /// <summary>
      /// Reports false here and is overridden to report true by the exception subclass.
      /// </summary>
      public virtual bool IsException => false;

      internal FacingsMonitoringQuestion FacingsMonitoringQuestion { get; private set; }
   }
}
