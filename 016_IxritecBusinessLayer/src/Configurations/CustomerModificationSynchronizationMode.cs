/*
 * How customer changes sync; Automatically shares value 1 with ForceBackgroundSynchronization, so
 * the two cannot be told apart.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum CustomerModificationSynchronizationMode
    {
        FollowBackgroundSynchronization = 0,
        ForceBackgroundSynchronization = 1,
        Automatically = ForceBackgroundSynchronization,
        OnlyAddedCustomers = 2,
    }
}
