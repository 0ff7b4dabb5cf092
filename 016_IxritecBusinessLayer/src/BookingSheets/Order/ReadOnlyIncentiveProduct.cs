/*
 * Reads one incentive product as stored on a booking sheet order, keyed by order and product id.
 * When a stored row exists, names, quantity and unit name come from it, and the product and its
 * package are resolved lazily. Otherwise only the product is built from the given id, the unit is
 * null, and the text fields and quantity stay unset.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class ReadOnlyIncentiveProduct
    {
        /// <summary>
        /// The left outer join keeps the stored row even when no matching product exists, in which
        /// case ProductId is null.
        /// </summary>
        private const String ReadOnlyIncentiveProductStatement = @"
         select Product.PRD_ID as ProductId,
                BookingSheetOrderIncentiveProduct.BSOIP_ProductName as ProductName,
                BookingSheetOrderIncentiveProduct.BSOIP_ProductLongName as ProductLongName,
                BookingSheetOrderIncentiveProduct.BSOIP_Quantity as Quantity,
                BookingSheetOrderIncentiveProduct.BSOIP_PackagingUnit as UnitName
           from BookingSheetOrderIncentiveProduct
               left outer join Product
                 on Product.PRD_ID = BookingSheetOrderIncentiveProduct.PRD_ID
          where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderHeaderId
            and BookingSheetOrderIncentiveProduct.PRD_ID = @productId";

        private Lazy<Product> _product;
        private Lazy<ProductPackage> _unit;

        internal ReadOnlyIncentiveProduct(BookingSheetOrder bookingSheetOrder, int productId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ReadOnlyIncentiveProductStatement, true,
                new DbIntParameter("bookingSheetOrderHeaderId", bookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("productId", productId)))
            {
                if (dataReaderRow != null)
                {
                    FillFieldsFromDataReader(dataReaderRow);

                    return;
                }

                // Fallback when the order has no stored row for this product, as for a product
                // listed only on the booking sheet definition.
                _product = new Lazy<Product>(() => new Product(productId));
                _unit = new Lazy<ProductPackage>(() => null);
            }
        }

        public Product Product => _product.Value;

        public string ProductName { get; internal set; }

        public string ProductLongName { get; internal set; }

        public decimal? Quantity { get; internal set; }

        public ProductPackage Unit => _unit.Value;

        public string UnitName { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            int? productId = dataReaderRow.GetIntValue("ProductId");

            // A null ProductId makes Product null, which in turn makes Unit null.
            _product = new Lazy<Product>(() => productId == null ? null : new Product((int)productId));
            ProductName = dataReaderRow.GetStringValue("ProductName", true);
            ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);
            // A missing stored quantity reads as zero, unlike the no-row case where Quantity stays
            // null.
            Quantity = dataReaderRow.GetDecimalValue("Quantity") ?? 0;
            UnitName = dataReaderRow.GetStringValue("UnitName", true);
            // The package is looked up by the stored unit name only on first access of Unit, after
            // Product has been resolved.
            _unit = new Lazy<ProductPackage>(() => _product.Value == null || UnitName == null ? null : _product.Value.GetPackage(UnitName));
        }
    }
}
