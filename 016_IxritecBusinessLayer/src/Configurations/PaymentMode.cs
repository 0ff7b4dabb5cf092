/*
 * Whether payment settings are global or depend on the sales team.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum PaymentMode
    {
        Global = 0,
        SalesTeamDependent = 1,
    }
}
