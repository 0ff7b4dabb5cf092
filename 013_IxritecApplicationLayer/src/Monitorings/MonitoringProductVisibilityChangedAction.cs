/*
 * The action that changed a monitoring product's visibility: checked, unchecked, or added to the
 * shopping list.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Monitorings.MonitoringProductVisibilityChangedAction"/>
	/// </summary>
	public enum MonitoringProductVisibilityChangedAction
	{
		Checked,
		Unchecked,
		AddedToShoppingList
	}
}
