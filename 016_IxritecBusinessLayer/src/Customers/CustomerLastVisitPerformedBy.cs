/*
 * Scopes deciding whose last customer visit counts; implicit values 0 to 2.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerLastVisitPerformedBy
    {
        LoggedUser,
        AnyUserFromSameSalesTeam,
        AnyUser,
    }
}
