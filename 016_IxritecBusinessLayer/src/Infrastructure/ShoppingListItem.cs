/*
 * Read-only row of a customer's shopping list, identified by customer and product ids, with an
 * optional quantity and package name. Only this assembly can create one.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public class ShoppingListItem
    {
        internal ShoppingListItem(int customerInternalId, int productInternalId, decimal? quantity, string packageName)
        {
            CustomerInternalId = customerInternalId;
            ProductInternalId = productInternalId;
            Quantity = quantity;
            PackageName = packageName;
        }

        public int CustomerInternalId { get; }

        public int ProductInternalId { get; }

        public decimal? Quantity { get; }

        public string PackageName { get; }
    }
}
