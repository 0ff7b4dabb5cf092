namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The column titles of row 1 of the rows sheet, as they were read.
    /// </summary>
    public class ExcelImportOrderRowHeaders
    {
        public ExcelImportOrderRowHeaders(string productId, string quantity, string unit, string discount)
        {
            ProductId = productId;
            Quantity = quantity;
            Unit = unit;
            Discount = discount;
        }

        public string ProductId { get; }

        public string Quantity { get; }

        public string Unit { get; }

        public string Discount { get; }

        /// <summary>
        /// The discount column is optional, so only product, quantity and unit must have a title.
        /// </summary>
        public bool AreAllSet()
        {
            return !string.IsNullOrWhiteSpace(ProductId) && !string.IsNullOrWhiteSpace(Quantity) && !string.IsNullOrWhiteSpace(Unit);
        }

        public bool ContainsDiscountColumn()
        {
            return !string.IsNullOrWhiteSpace(Discount);
        }
    }
}
