/*
 * Payment configuration load result, EverythingOk being the zero default.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentConfigurationError
	{
		EverythingOk,
		MissingConfiguration,
		CorruptedConfiguration,
		ConfigurationVersionHigherThanExpected,
	}
}
