/*
 * Quota scope: in total, per customer, per activity or per order.
 */
namespace Ixritec.BusinessLayer.Products.Quota
{
    public enum ProductQuotaType
    {
        InTotal,
        PerCustomer,
        PerActivity,
        PerOrder
    }
}
