/*
 * Five distinct options, values 0 to 4, for how other users' orders and compensations are shown.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum DistributionOtherUsersOrdersAndCompensationsOption
    {
        Territory = 0,
        Creator = 1,
        Customer = 2,
        OnlyWhenDocumentsAreAllowedToBeEdited = 3,
        HideOthersData = 4,
    }
}
