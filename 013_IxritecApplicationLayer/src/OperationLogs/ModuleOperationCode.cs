/*
 * Module codes for operation logging, numbered by position from Orders at 0 to CustomerDetails at
 * 15.
 */
namespace Ixritec.ApplicationLayer.OperationLogs
{
	public enum ModuleOperationCode
	{
		Orders,
		Forms,
		Journeys,
		Expenses,
		Monitorings,
		Receivables,
		Compensations,
		Tasks,
		Planograms,
		Locations,
		TradeAssets,
		SalesFolder,
		Messages,
		Contracts,
		BookingSheets,
		CustomerDetails
	}
}
