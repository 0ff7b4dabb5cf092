/*
 * Scope of a combo product condition: per total, per customer or per activity.
 */
namespace Ixritec.BusinessLayer.Products
{
    internal enum ComboProductConditionType
    {
        PerTotal,
        PerCustomer,
        PerActivity
    }
}
