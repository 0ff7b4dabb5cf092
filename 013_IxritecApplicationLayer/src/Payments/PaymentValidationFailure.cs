/*
 * Reasons a payment can fail validation: method, signature, check number, bank and photo rules,
 * value limits, overspent budget and the daily limit.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentValidationFailure
	{
		PaymentMethodHasNoValue,
		OneOrMorePaymentBookingSheetItemHigherThanMaxValue,
		ContactSignatureOrContactNameIsMandatory,
		CheckNumberIsMandatory,
		CheckNumberHasBeenAlreadyUsed,
		CheckNumberLengthIsNotBetweenMinValueAndMaxValue,
		ValuePaidInPaymentIsLowerThanMinValueOrHigherThanMaxValue,
		OverspentBudget,
		PaymentDayLimitExceeded,
		CheckBankNameIsMandatory,
		CheckPhotoIsMandatory,
	}
}
