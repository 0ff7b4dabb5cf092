/*
 * Wraps a business-layer result that checks whether an item quantity is returnable. Quantity reads
 * through to the wrapped result. GetAtomicPackageAsync reads AtomicUnit inside
 * CustomTaskScheduler.Schedule and wraps it in a new ProductPackage, or returns null when the unit
 * is absent.
 */
using Ixritec.ApplicationLayer.Products;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemQuantityReturnableValidationResult: OrderItemValidationResult
    {
        private readonly BusinessLayer.Documents.Orders.OrderItemQuantityReturnableValidationResult _orderItemQuantityReturnableValidationResult;

        private OrderItemQuantityReturnableValidationResult(BusinessLayer.Documents.Orders.OrderItemQuantityReturnableValidationResult orderItemValidationResult) : base(
            orderItemValidationResult)
        {
            _orderItemQuantityReturnableValidationResult = orderItemValidationResult;
        }

        public static OrderItemQuantityReturnableValidationResult Create(
            BusinessLayer.Documents.Orders.OrderItemQuantityReturnableValidationResult orderItemValidationResult)
        {
            return new OrderItemQuantityReturnableValidationResult(orderItemValidationResult);
        }

        /// <summary>
        /// Read live from the wrapped result on every access, not copied.
        /// </summary>
        public decimal Quantity => _orderItemQuantityReturnableValidationResult.Quantity;

        public async Task<ProductPackage> GetAtomicPackageAsync()
        {
            ProductPackage result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = _orderItemQuantityReturnableValidationResult.AtomicUnit;
                // The result is assigned inside the scheduled lambda and returned only after the
                // await completes.
                result = bl == null ? null : new ProductPackage(bl);
            });

            return result;
        }
    }
}
