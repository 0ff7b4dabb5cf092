/*
 * Holds the attribute names and attribute values read from compensation configuration as fixed
 * strings. The groups cover validation switches, budget deduction mode, base price and SQL field
 * names, item-type scope for validations, cancellation availability and signature requirement.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationConfigurationAttribute
	{
		/// <summary>
		/// Names of built-in validations; given items are checked against the default unit, taken
		/// items against the minimal unit.
		/// </summary>
		internal const string ValidationAllowOnlyGivenItemWithBatchNumbers = "AllowOnlyGivenItemWithBatchNumbers";
		internal const string ValidationAllowOnlyGivenItemWithBatchBestBeforeDates = "AllowOnlyGivenItemWithBatchBestBeforeDates";
		internal const string ValidationAllowOnlyTakenItemWithBatchNumbers = "AllowOnlyTakenItemWithBatchNumbers";
		internal const string ValidationAllowOnlyTakenItemWithBatchBestBeforeDates = "AllowOnlyTakenItemWithBatchBestBeforeDates";
		internal const string ValidationAllowGivenItemOnlyDefaultUnit = "AllowOnlyDefaultUOMForGivenItem";
		internal const string ValidationAllowTakenItemOnlyMinimalUnit = "AllowOnlyMinimalUOMForTakenItem";
		/// <summary>
		/// The budget deduction element's "Value" attribute takes either the commitment or the
		/// spending value below.
		/// </summary>
		internal const string BudgetDeductionValueName = "Value";
		internal const string BudgetDeductionCommitmentValue = "Commitment";
		internal const string BudgetDeductionSpendingValue = "Spending";
		internal const string DefaultBasePriceGeneralBasePriceValue = "GeneralBasePrice";

		/// <summary>
		/// Attributes naming the result columns that hold the product and the base price in custom
		/// SQL.
		/// </summary>
		internal const string SqlProductField = "SQLProductField";
		internal const string SqlBasePriceField = "SQLBasePriceField";

		/// <summary>
		/// The "ItemType" attribute selects which items a validation covers: all, compensating or
		/// compensated.
		/// </summary>
		internal const string ValidationItemType = "ItemType";
		internal const string ValidationItemTypeAllValue = "All";
		internal const string ValidationItemTypeCompensatingValue = "Compensating";
		internal const string ValidationItemTypeCompensatedValue = "Compensated";

		/// <summary>
		/// String forms of the cancellation availability modes that CanCancel switches on.
		/// </summary>
		internal const string AnytimeCancellationAvailabilityValue = "Anytime";
		internal const string NotAllowedCancellationAvailabilityValue = "NotAllowed";
		internal const string TillSynchronizationCancellationAvailabilityValue = "TillSynchronization";
		internal const string UntilActivityFinishCancellationAvailabilityValue = "UntilActivityFinish";

		/// <summary>
		/// Values accepted for whether a signature is optional or mandatory.
		/// </summary>
		internal const string OptionalSignatureRequirementValue = "Optional";
		internal const string MandatorySignatureRequirementValue = "Mandatory";
	}
}
