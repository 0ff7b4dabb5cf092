/*
 * Internal counterpart of RoundEndPricesTo for row discounts, with values 0 to 4 and no aliases.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum RoundRowDiscounts
    {
        No = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
    }
}
