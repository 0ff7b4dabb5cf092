/*
 * Abstract base for product filters tied to an order draft: each subclass applies its value to a
 * ProductCollectionFilterBuilder for a given OrderDraft and reports changes through two events,
 * which the protected helpers post to the UI context rather than invoking inline.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    public abstract class OrderProductFilterBase
    {
        internal OrderProductFilterBase()
        {
        }

        public abstract OrderProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        internal abstract bool HasAvailableItems { get; }

        public event EventHandler ValueChanged;

        public event EventHandler AvailableValuesChanged;

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(ProductCollectionFilterBuilder filter, OrderDraft order);

        protected void RaiseValueChanged()
        {
            // Copying the delegate into a local before the null check means a handler removed
            // meanwhile cannot make the invocation hit null; the posted callback runs the captured
            // handlers.
            EventHandler handler = this.ValueChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        protected void RaiseAvailableValuesChanged()
        {
            EventHandler handler = this.AvailableValuesChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
