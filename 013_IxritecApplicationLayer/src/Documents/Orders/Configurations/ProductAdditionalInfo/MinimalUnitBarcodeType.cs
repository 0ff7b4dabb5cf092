/*
 * Built-in information type named MinimalUnitBarcode that finds the product's minimal package and
 * returns one entry holding the barcode registered for that package's unit name.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class MinimalUnitBarcodeType : OrderProductInformationType
    {
        public MinimalUnitBarcodeType()
            : base("MinimalUnitBarcode")
        {

        }

        internal override IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData)
        {
            List<BuildInOrderProductInformation> result = new List<BuildInOrderProductInformation>();

            var product = productInformationData.BlProduct;

            var minimalUnit = product.GetMinimalPackage();
            var barcodes = product.GetProductBarcodes();
            // The barcodes are loaded before the search; the lookup takes the first barcode whose
            // unit equals the minimal package name.
            barcodes.LoadItems();


            string unitBarcode = null;
            if (minimalUnit != null)
            {
                var selectedBarcode = barcodes.FirstOrDefault(x => x.Unit == minimalUnit.Name);
                if (selectedBarcode != null)
                {
                    unitBarcode = selectedBarcode.Barcode;
                }

            }

            // One entry is always returned; with no minimal package or no matching barcode its
            // value is null.
            result.Add(new BuildInOrderProductInformation(BuildInOrderProductInformationType.MinimalUnitBarcode, null, unitBarcode));

            return result;
        }
    }
}
