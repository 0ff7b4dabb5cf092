/*
 * Product list configuration load result, EverythingOk being the zero default.
 */
namespace Ixritec.ApplicationLayer.Products
{
	public enum ProductListConfigurationError
	{
		EverythingOk,
		MissingConfiguration,
		CorruptedConfiguration,
		ConfigurationVersionHigherThanExpected
	}
}
