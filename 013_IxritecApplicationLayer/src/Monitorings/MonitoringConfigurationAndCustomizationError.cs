/*
 * Result of checking monitoring configuration and customization: either EverythingOk, or the part
 * that is missing or corrupted, a configuration version higher than expected, or wrong SQL in a
 * customization.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Monitorings.MonitoringConfigurationAndCustomizationError"/>
	/// </summary>
	public enum MonitoringConfigurationAndCustomizationError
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
