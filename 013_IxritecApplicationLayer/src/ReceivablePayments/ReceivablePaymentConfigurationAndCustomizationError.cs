/*
 * Outcome codes for checking receivable payment configuration and customization. EverythingOk is
 * value zero, so a default value reads as success, and each later member names one failure.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public enum ReceivablePaymentConfigurationAndCustomizationError
    {
        EverythingOk,

        MissingConfiguration,
        MissingReferencedCustomization,

        CorruptedConfigurationOrCustomization,
        MissingReferencedElementInCustomization,
        ConfigurationVersionHigherThanExpected,
        CorruptedCustomization,
        WrongSqlInCustomization
    }
}
