/*
 * Print template kinds with fixed codes 0 to 11, from order to customer.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
	public enum PrintTemplateType
	{
		Order = 0,
		Payment = 1,
		BookingSheetOfficial = 2,
		BookingSheetSuggested = 3,
		Compensation = 4,
		Monitoring = 5,
		ReceivablePayment = 6,
		PosMaterialMovementGive = 7,
		PosMaterialMovementTake = 8,
		PosAudit = 9,
		ActivitiesList = 10,
		Customer = 11,
	}
}
