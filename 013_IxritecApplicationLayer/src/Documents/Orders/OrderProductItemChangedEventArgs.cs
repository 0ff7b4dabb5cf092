/*
 * Carries the position and product of a changed order product item for event subscribers.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderProductItemChangedEventArgs
    {
        internal OrderProductItemChangedEventArgs(int index, OrderProductItem product)
        {
            this.Index = index;
            this.Product = product;
        }

        public int Index { get; }

        public OrderProductItem Product { get; }
    }
}
