/*
 * Results of checking booking sheet configuration and customization. EverythingOk is the first
 * member, so the zero default means no error.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetConfigurationAndCustomizationError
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
