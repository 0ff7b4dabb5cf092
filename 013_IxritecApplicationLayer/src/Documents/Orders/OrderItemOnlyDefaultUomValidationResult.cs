/*
 * Wraps a business-layer validation result that carries a default unit of measure. The unit is
 * copied once in the constructor.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemOnlyDefaultUomValidationResult: OrderItemValidationResult
    {
        private OrderItemOnlyDefaultUomValidationResult(BusinessLayer.Documents.Orders.OrderItemOnlyDefaultUomValidationResult orderItemValidationResult) : base(orderItemValidationResult)
        {
            // Read once here, so this property keeps the string the wrapped result held at
            // construction.
            DefaultUom = orderItemValidationResult.DefaultUom;
        }

        public static OrderItemOnlyDefaultUomValidationResult Create(BusinessLayer.Documents.Orders.OrderItemOnlyDefaultUomValidationResult orderItemValidationResult)
        {
            return new OrderItemOnlyDefaultUomValidationResult(orderItemValidationResult);
        }

        public string DefaultUom { get; }
    }
}
