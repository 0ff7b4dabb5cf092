/*
 * Internal result of a configuration check, where zero, EverythingOk, means no error.
 */
namespace Ixritec.BusinessLayer.Customers
{
    enum CustomerConfigurationAndCustomizationError
    {
        EverythingOk = 0,
        MissingConfiguration = 1,
        MissingConfigurationVersion = 2,
        ConfigurationVersionHigherThanExpected = 3,
    }
}
