/*
 * Holds the string names of configuration sections and entries for receivable payments. These
 * cover validation lists for payments and cash movements, available receivables, general settings
 * and receivable flags. Each of these five has a Custom counterpart, and there is also a built-in
 * receivables name. Only constant strings are declared here.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    internal class ReceivablePaymentConfigurationConst
    {
        internal const string ConfigNameReceivablePayment = "ReceivablePayment";
        internal const string ReceivablePaymentValidations = "ReceivablePaymentValidations";
        internal const string CashMovementValidations = "CashMovementValidations";
        internal const string CustomValidation = "CustomValidation";
        /// <summary>
        /// The value differs from the name: the string is Validation, not CustomValidationItem.
        /// </summary>
        internal const string CustomValidationItem = "Validation";
        internal const string CustomReceivablePaymentValidations = "CustomReceivablePaymentValidations";
        internal const string CustomCashMovementValidations = "CustomCashMovementValidations";
        internal const string AvailableReceivables = "AvailableReceivables";
        internal const string GeneralSettings = "GeneralSettings";
        internal const string BuiltInAvailableReceivables = "BuiltInAvailableReceivables";
        internal const string CustomGeneralSettings = "CustomGeneralSettings";
        internal const string CustomAvailableReceivables = "CustomAvailableReceivables";
        internal const string ReceivableFlags = "ReceivableFlags";
        internal const string CustomReceivableFlags = "CustomReceivableFlags";
        internal const string CustomFlag = "CustomFlag";
    }
}
