/*
 * Four customer modification permission levels, numbered 0 to 3 by declaration order.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerModificationPermission
    {
        All,
        ProspectOnly,
        LiveOnly,
        None,
    }
}
