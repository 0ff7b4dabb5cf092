/*
 * Shopping list filter choices: all, on the list, or not on it.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterShoppingListOption
	{
		All,
		OnShoppingList,
		NotOnShoppingList,
	}
}
