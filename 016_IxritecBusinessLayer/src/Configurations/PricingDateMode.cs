/*
 * Internal choice of the date used for pricing: DeliveryDate by default, or CreationDate.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum PricingDateMode
    {
        DeliveryDate = 0,
        CreationDate = 1,
    }
}
