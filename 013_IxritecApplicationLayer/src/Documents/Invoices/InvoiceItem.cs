using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using BlInvoiceItem = Ixritec.BusinessLayer.Documents.Invoices.InvoiceItem;

namespace Ixritec.ApplicationLayer.Documents.Invoices
{
    /// <summary>
    ///     Invoice item.
    /// </summary>
    public class InvoiceItem
    {
        /// <summary>
        /// Wrapped business-layer item; all values are read through it on each access.
        /// </summary>
        private readonly BlInvoiceItem _invoiceItem;

        /// <summary>
        /// Created only from within this assembly, for example by Invoice when it loads items.
        /// </summary>
        internal InvoiceItem(BlInvoiceItem invoiceItem)
        {
            _invoiceItem = invoiceItem;
        }

        /// <summary>
        ///     Internal unique numeric identificator of the invoice item.
        /// </summary>
        /// <remarks>
        ///     It may not the same as InvoiceItemId on the server, because it is unique over
        ///     all collections of invoice items.
        /// </remarks>
        public int InvoiceItemInternalId => _invoiceItem.InvoiceItemInternalId;

        /// <summary>
        ///     Sequence number of the invoiceItem in the invoice
        /// </summary>
        public int SequenceNumber => _invoiceItem.SequenceNumber;

        /// <summary>
        ///     Gets the display name of the product.
        /// </summary>
        /// <value>The display name of the product.</value>
        public string ProductName => _invoiceItem.ProductName;

        /// <summary>
        ///     Gets the display long name of the product.
        /// </summary>
        /// <value>The display long name of the product.</value>
        public string ProductLongName => _invoiceItem.ProductLongName;

        /// <summary>
        ///     Quantity.
        /// </summary>
        public decimal Quantity => _invoiceItem.Quantity;

        /// <summary>
        ///     VAT level 1 rate in %.
        /// </summary>
        public decimal? VATRate => _invoiceItem.VATRate;

        /// <summary>
        ///     VAT level 1 value in currency.
        /// </summary>
        public decimal? VAT => _invoiceItem.VAT;

        /// <summary>
        ///     VAT level 2 rate in %.
        /// </summary>
        public decimal? VAT2Rate => _invoiceItem.VAT2Rate;

        /// <summary>
        ///     VAT level 2 value in currency.
        /// </summary>
        public decimal? VAT2 => _invoiceItem.VAT2;

        /// <summary>
        ///     VAT level 3 rate in %.
        /// </summary>
        public decimal? VAT3Rate => _invoiceItem.VAT3Rate;

        /// <summary>
        ///     VAT level 3 value in currency.
        /// </summary>
        public decimal? VAT3 => _invoiceItem.VAT3;

        /// <summary>
        /// Item value after discounts, before VAT; compare with ValueWithoutDiscountsAndVAT to get
        /// the discount amount.
        /// </summary>
        public decimal ValueWithoutVAT => _invoiceItem.ValueWithoutVAT;
        
        public decimal ValueWithoutDiscountsAndVAT => _invoiceItem.ValueWithoutDiscountsAndVAT;

        /// <summary>
        ///     Gets the product in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<Product> GetProductAsync()
        {
            Product result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Null when the item has no product, so callers must handle a null result.
                if (_invoiceItem.Product != null)
                {
                    result = new Product(_invoiceItem.Product);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the unit in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<ProductPackage> GetUnitAsync()
        {
            ProductPackage result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The unit is exposed as a ProductPackage; it is null when the item has no unit.
                if (_invoiceItem.Unit != null)
                {
                    result = new ProductPackage(_invoiceItem.Unit);
                }
            });

            return result;
        }
    }
}
