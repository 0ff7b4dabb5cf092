/*
 * Fact sheet configuration errors: configuration missing or invalid, or a value missing.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public enum FactSheetExceptionError
    {
        ConfigurationMissing,
        ConfigurationInvalid,
        MissingValue,
    }
}
