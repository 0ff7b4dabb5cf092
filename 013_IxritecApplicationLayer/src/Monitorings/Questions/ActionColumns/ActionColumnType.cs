/*
 * Action column kinds: check product, shopping list, or shopping list with quantity.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns
{
	public enum ActionColumnType
	{
		CheckProduct,
		ShoppingList,
		ShoppingListWithQuantity,
	}
}
