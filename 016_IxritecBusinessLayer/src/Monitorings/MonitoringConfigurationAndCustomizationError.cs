/*
 * Configuration and customization error codes with explicit values 0 to 7, where EverythingOk at 0
 * means no error; the receivable payment error enum uses the same codes.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringConfigurationAndCustomizationError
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
