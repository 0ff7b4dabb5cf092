/*
 * Limits order history to orders from the last activity, or shows all orders.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
	public enum OrderHistoryFilterType
	{
		OrdersFromLastActivity,
		AllHistoricalOrders
	}
}
