/*
 * Internal error set without the missing-element and wrong-SQL codes, so
 * ConfigurationVersionHigherThanExpected is 4 here but 5 in the monitoring enum.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    internal enum StoreRatingConfigurationAndCustomizationError
    {
        EverythingOk,
        MissingConfiguration,
        MissingReferencedCustomization,
        CorruptedConfigurationOrCustomization,
        ConfigurationVersionHigherThanExpected,
        CorruptedCustomization
    }
}
