using Ixritec.ApplicationLayer.Core.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// A quick-entry order item field as configured, with the label to show for it.
    /// </summary>
    public class OrderItemFieldTypeWithLabel
    {
        public OrderItemFieldType Type { get; set; }

        public string Label { get; set; }
    }
}
