
/*
 * Action column for the CheckProduct kind. It only reports that kind and otherwise relies on the
 * shared action column base.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns
{
    public class CheckProductActionColumn : ActionColumn
    {
        internal CheckProductActionColumn(BusinessLayer.Monitorings.ActionColumn monitoringQuestion) : base(monitoringQuestion)
        {
        }
        public override ActionColumnType ActionColumnType => ActionColumnType.CheckProduct;
    }
}
