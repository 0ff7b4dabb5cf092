/*
 * Action column for the ShoppingListWithQuantity kind. On top of the base behavior, it builds
 * basket entries that combine a product, a quantity and a package.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns
{
    public class ShoppingListWithQuantityActionColumn : ActionColumn
    {
        internal ShoppingListWithQuantityActionColumn(BusinessLayer.Monitorings.ActionColumn monitoringQuestion) : base(monitoringQuestion)
        {
        }

        public override ActionColumnType ActionColumnType => ActionColumnType.ShoppingListWithQuantity;

        /// <summary>
        /// Each call creates a new basket object from the given values. No quantity or package
        /// check happens here.
        /// </summary>
        public MonitoringProductBasket GetMonitoringProductBasket(EditableMonitoringProduct product,decimal quantity, ProductPackage productPackage)
        {
            return new MonitoringProductBasket(product, quantity,productPackage);
        }
    }
}
