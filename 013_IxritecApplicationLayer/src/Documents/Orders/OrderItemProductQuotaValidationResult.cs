/*
 * Wraps a business-layer product quota validation result. It keeps the quota, and it holds an
 * exceeded quantity that can be updated later and announced through ExceededQtyChanged. The
 * quota's application-layer form is built on request through CustomTaskScheduler.Schedule.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products.Quota;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemProductQuotaValidationResult: OrderItemValidationResult
    {
        private readonly BusinessLayer.Products.Quota.ProductQuota _productQuotaBl;

        private OrderItemProductQuotaValidationResult(BusinessLayer.Documents.Orders.OrderItemProductQuotaValidationResult orderItemValidationResult) : base(orderItemValidationResult)
        {
            _productQuotaBl = orderItemValidationResult.ProductQuota;
            // Converts the exceeded quantity into the quota's display unit, so 24 with a
            // DisplayUnit.Qty of 12 gives 2. A zero Qty throws DivideByZeroException, because this
            // is a decimal division.
            ExceededQty = orderItemValidationResult.ExceededQty / (decimal)_productQuotaBl.DisplayUnit.Qty;
        }

        public event EventHandler ExceededQtyChanged;

        public static OrderItemProductQuotaValidationResult Create(BusinessLayer.Documents.Orders.OrderItemProductQuotaValidationResult orderItemValidationResult)
        {
            return new OrderItemProductQuotaValidationResult(orderItemValidationResult);
        }

        public decimal ExceededQty { get; private set; }

        /// <summary>
        /// Builds a new ProductQuota on every call. Nothing is cached.
        /// </summary>
        public async Task<ProductQuota> GetProductQuotaAsync()
        {
            ProductQuota result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = ProductQuota.Create(_productQuotaBl);
            });

            return result;
        }

        /// <summary>
        /// Stores the value exactly as passed, with none of the display-unit division the
        /// constructor applies. It then raises the event.
        /// </summary>
        internal void OnExceededQtyChanged(decimal exceededQty)
        {
            ExceededQty = exceededQty;
            ExceededQtyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
