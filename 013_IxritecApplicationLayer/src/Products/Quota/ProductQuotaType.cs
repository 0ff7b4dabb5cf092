/*
 * Scopes a product quota can apply to, from total down to one order.
 */
namespace Ixritec.ApplicationLayer.Products.Quota
{
	public enum ProductQuotaType
	{
		InTotal,
		ForTerritory,
		PerCustomer,
		PerActivity,
		PerOrder,
	}
}
