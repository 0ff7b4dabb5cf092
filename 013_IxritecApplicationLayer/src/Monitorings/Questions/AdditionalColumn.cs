/*
 * Base for question types that act as additional columns; each subclass reports its column kind
 * and otherwise inherits question behaviour.
 */
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public abstract class AdditionalColumn : MonitoringQuestion
    {
        public abstract AdditionalColumnType AdditionalColumnType { get; }

        internal AdditionalColumn(BL.MonitoringQuestion monitoringQuestion)
            :base(monitoringQuestion)
        {}

    }
}
