/*
 * Payment configuration results; EverythingOk at 0 means no error.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentConfigurationError
    {
        EverythingOk,
        MissingConfiguration,
        CorruptedConfiguration,
        ConfigurationVersionHigherThanExpected
    }
}
