/*
 * Outcome of loading compensation configuration and its customization. EverythingOk is 0, so a
 * default value reads as success; every other member names one failure.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensationConfigurationAndCustomizationError
    {
        EverythingOk,
        MissingConfiguration,
        MissingReferencedCustomization,
        CorruptedConfigurationOrCustomization,
        MissingReferencedElementInCustomization,
        ConfigurationVersionHigherThanExpected,
        CorruptedCustomization,
        WrongSqlInCustomization,
    }
}
