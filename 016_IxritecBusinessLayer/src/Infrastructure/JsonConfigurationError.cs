/*
 * JSON configuration loading outcomes; EverythingOk is 0, so a default value reports success.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public enum JsonConfigurationError
    {
        EverythingOk,
        MissingConfiguration,
        CorruptedConfiguration,
        ConfigurationVersionHigherThanExpected,
        VersionAttributeIsMissing,
        MissingMandatoryFields,
    }
}
