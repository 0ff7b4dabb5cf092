/*
 * Wraps a business-layer packaging-notification validation result for the application layer.
 * MissingCount and TargetCount read through to the wrapped result on each access. The two package
 * getters run their read inside CustomTaskScheduler.Schedule and await it before returning. Each
 * call builds a new ProductPackage.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemNextPackagingNotificationPercentageValidationResult: OrderItemValidationResult
    {
        private readonly BusinessLayer.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult _orderItemValidationResult;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private OrderItemNextPackagingNotificationPercentageValidationResult(BusinessLayer.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult orderItemValidationResult) : base(orderItemValidationResult)
        {
            _orderItemValidationResult = orderItemValidationResult;
        }

        public int MissingCount => _orderItemValidationResult.MissingCount;

        public int TargetCount => _orderItemValidationResult.TargetCount;

        public static OrderItemNextPackagingNotificationPercentageValidationResult Create(
            BusinessLayer.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult
                orderItemValidationResult)
        {
            return new OrderItemNextPackagingNotificationPercentageValidationResult(orderItemValidationResult);
        }

        public async Task<ProductPackage> GetCurrentPackageAsync()
        {
            ProductPackage result = null;
            // The lambda writes into the captured local, and the local is read only after the
            // await finishes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = _orderItemValidationResult.CurrentUnit;
                // A null CurrentUnit gives a null package rather than a wrapper around null.
                result = bl == null ? null : new ProductPackage(bl);
            });

            return result;
        }

        public async Task<ProductPackage> GetTargetPackageAsync()
        {
            ProductPackage result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = _orderItemValidationResult.TargetUnit;
                // Same null rule as the current package, applied to TargetUnit.
                result = bl == null ? null : new ProductPackage(bl);
            });

            return result;
        }
    }
}
