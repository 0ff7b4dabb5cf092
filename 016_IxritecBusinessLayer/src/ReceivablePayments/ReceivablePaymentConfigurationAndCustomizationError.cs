/*
 * Error codes 0 to 7 that match MonitoringConfigurationAndCustomizationError value for value, with
 * 0 meaning no error.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivablePaymentConfigurationAndCustomizationError
    {
        EverythingOk = 0,
        MissingConfiguration = 1,
        MissingReferencedCustomization = 2,
        CorruptedConfigurationOrCustomization = 3,
        MissingReferencedElementInCustomization = 4,
        ConfigurationVersionHigherThanExpected = 5,
        CorruptedCustomization = 6,
        WrongSqlInCustomization = 7
    }
}
