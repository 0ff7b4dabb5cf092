namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Order product type.
    /// </summary>
    public enum OrderProductType
    {
        /// <summary>
        /// Product item.
        /// </summary>
        ProductItem,

        /// <summary>
        /// UCP product item.
        /// </summary>
        AggregatedProduct
    }
}
