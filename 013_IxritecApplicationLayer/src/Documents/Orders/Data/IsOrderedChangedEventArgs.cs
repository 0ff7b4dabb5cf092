/*
 * Carries an order item's identifier and its new ordered flag. Both are fixed at construction, and
 * the identifier is readable only inside the assembly.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
    public class IsOrderedChangedEventArgs
    {
        internal IsOrderedChangedEventArgs(string orderItemIdentifier, bool isOrdered)
        {
            OrderItemIdentifier = orderItemIdentifier;
            IsOrdered = isOrdered;
        }

        public bool IsOrdered { get; private set; }
        internal string OrderItemIdentifier { get; private set; }
    }
}
