
/*
 * Action column for the ShoppingList kind. It only reports that kind and otherwise relies on the
 * shared action column base.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns
{
    public class ShoppingListActionColumn : ActionColumn
    {
        internal ShoppingListActionColumn(BusinessLayer.Monitorings.ActionColumn monitoringQuestion) : base(monitoringQuestion)
        {
        }

        public override ActionColumnType ActionColumnType => ActionColumnType.ShoppingList;
    }
}
