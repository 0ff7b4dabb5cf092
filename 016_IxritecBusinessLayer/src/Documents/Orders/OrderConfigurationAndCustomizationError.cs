/*
 * Outcome of loading order configuration. EverythingOk is 0 and so the default; the members match
 * CompensationConfigurationAndCustomizationError one for one, in the same order.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderConfigurationAndCustomizationError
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
