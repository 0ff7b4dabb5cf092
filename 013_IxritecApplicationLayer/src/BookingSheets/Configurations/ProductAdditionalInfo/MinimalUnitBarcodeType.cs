/*
 * Produces a single entry that holds the barcode whose unit equals the name of the product's
 * minimal package. The value is null when there is no minimal package or no barcode with that
 * unit.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    internal class MinimalUnitBarcodeType : BookingSheetProductInformationType
    {
        public MinimalUnitBarcodeType() : base("MinimalUnitBarcode")
        {
        }

        internal override IEnumerable<BuildInBookingSheetProductInformation> GetProductInformation(Product product,
            Customer customer, SalesTeam salesTeam)
        {
            var productInformation = new List<BuildInBookingSheetProductInformation>();

            // The product is dereferenced without a null check, so a null product throws.
            // GetBuildInProductInformation catches and logs that exception.
            var minimalUnit = product.GetMinimalPackage();
            var productBarcodes = product.GetProductBarcodes();
            // Barcodes are loaded before the search, and the first match in load order is used.
            // Example: minimal package "Piece" with barcodes Piece 111 and Box 222 gives the value
            // "111".
            productBarcodes.LoadItems();
            string areBarcodeEqualToMinimalUnit = null;

            if (minimalUnit != null)
            {
                var productBarcode =
                    productBarcodes.FirstOrDefault(x => x.Unit == minimalUnit.Name);

                if (productBarcode != null)
                {
                    areBarcodeEqualToMinimalUnit = productBarcode.Barcode;
                }
            }
            productInformation.Add(new BuildInBookingSheetProductInformation(BuildInBookingSheetProductInformationType.MinimalUnitBarcode, null, areBarcodeEqualToMinimalUnit));

            return productInformation;
        }
    }
}
