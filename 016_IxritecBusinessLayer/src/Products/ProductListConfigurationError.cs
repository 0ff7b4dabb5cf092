/*
 * Product list configuration results; EverythingOk at 0 means no error, with the same members as
 * PaymentConfigurationError.
 */
namespace Ixritec.BusinessLayer.Products
{
    public enum ProductListConfigurationError
    {
        EverythingOk,
        MissingConfiguration,
        CorruptedConfiguration,
        ConfigurationVersionHigherThanExpected
    }
}
