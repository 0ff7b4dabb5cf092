/*
 * Produces a single entry that holds the barcode whose unit equals the name of the product's
 * default package. The value is null when there is no default package or no barcode with that
 * unit.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    internal class DefaultUnitBarcodeType : BookingSheetProductInformationType
    {
        public DefaultUnitBarcodeType() : base("DefaultUnitBarcode")
        {
        }

        internal override IEnumerable<BuildInBookingSheetProductInformation> GetProductInformation(Product product, Customer customer,
            SalesTeam salesTeam)
        {
            var productInformation = new List<BuildInBookingSheetProductInformation>();

            // The product is dereferenced directly here, so a null product throws. The caller
            // catches and logs that exception.
            var defaultPackage = product.GetDefaultPackage();
            var productBarcodes = product.GetProductBarcodes();
            // Items are loaded before the search. When several barcodes share the unit, the first
            // one in load order wins. Example: default package "Box" with barcodes Piece 111 and
            // Box 222 gives the value "222".
            productBarcodes.LoadItems();
            string areBarcodeEqualToDefaultUnit = null;

            if (defaultPackage != null)
            {
                var productBarcode =
                    productBarcodes.FirstOrDefault(x => x.Unit == defaultPackage.Name);

                if (productBarcode != null)
                {
                    areBarcodeEqualToDefaultUnit = productBarcode.Barcode;
                }
            }
            productInformation.Add(new BuildInBookingSheetProductInformation(BuildInBookingSheetProductInformationType.DefautUnitBarcode, null, areBarcodeEqualToDefaultUnit));

            return productInformation;
        }
    }
}
