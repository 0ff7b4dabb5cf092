/*
 * Holds the element names that make up compensation configuration as fixed strings. Built-in and
 * custom counterparts sit side by side for product list, base price, validations, general
 * settings, cancellation availability and signature requirement.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationConfigurationElement
	{
		internal const string GeneralSettings = "GeneralSettings";
		internal const string ProductList = "ProductList";
		/// <summary>
		/// Section names for budget deduction and for choosing a default base price either built-in
		/// or custom.
		/// </summary>
		internal const string BudgetDeduction = "BudgetDeduction";
		internal const string DefaultBasePrice = "DefaultBasePrice";
		internal const string BuiltInBasePrice = "BuiltInBasePrice";
		internal const string CustomBasePrice = "CustomBasePrice";
		/// <summary>
		/// Validation sections for the whole compensation and separately for compensating and
		/// compensated items, each holding built-in or custom validations.
		/// </summary>
		internal const string CompensationValidations = "CompensationValidations";
		internal const string CompensatingItemValidations = "CompensatingItemValidations";
		internal const string CompensatedItemValidations = "CompensatedItemValidations";
		internal const string BuiltInValidation = "BuiltInValidation";
		internal const string CustomValidation = "CustomValidation";

		/// <summary>
		/// Custom counterparts of the sections above, plus cancellation availability and signature
		/// requirement.
		/// </summary>
		internal const string CustomProductList = "CustomProductList";
		internal const string CustomDefaultBasePrice = "CustomDefaultBasePrice";
		internal const string CustomCompensationValidations = "CustomCompensationValidations";
		internal const string CustomCompensationItemValidations = "CustomCompensationItemValidations";
        /// <summary>
        /// The value is "Validation", which differs from the constant's own name.
        /// </summary>
        internal const string CustomValidationItem = "Validation";
		internal const string CustomGeneralSettings = "CustomGeneralSettings";
		internal const string CustomCancellationAvailability = "CustomCancellationAvailability";
		internal const string BuiltInCancellationAvailability = "BuiltInCancellationAvailability";
		internal const string CustomSignatureRequirement = "CustomSignatureRequirement";
		internal const string BuiltInSignatureRequirement = "BuiltInSignatureRequirement";
	}
}
