/*
 * Monitoring column bound to a monitoring row that carries one action type, fixed at construction
 * and read-only afterwards.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
   public class ActionColumn: NoneMonitoringQuestion
   {
      internal ActionColumn(int monitoringId, int monitoringRowId, ActionColumnType actionType)
         : base(monitoringId, monitoringRowId)
      {
         ActionType = actionType;
      }
      public ActionColumnType ActionType { get; }
   }
}
