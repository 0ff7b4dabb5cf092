/*
 * Built-in information type named DefaultUnitBarcode that finds the product's default package and
 * returns one entry holding the barcode registered for that package's unit name.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class DefaultUnitBarcodeType : OrderProductInformationType
    {
        public DefaultUnitBarcodeType()
            : base("DefaultUnitBarcode")
        {

        }

        internal override IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData)
        {
            List<BuildInOrderProductInformation> result = new List<BuildInOrderProductInformation>();

            var product = productInformationData.BlProduct;

            var defaultUnit = product.GetDefaultPackage();
            var barcodes = product.GetProductBarcodes();
            // The barcodes are loaded before the search; the lookup takes the first barcode whose
            // unit equals the package name.
            barcodes.LoadItems();


            string unitBarcode = null;
            if (defaultUnit != null)
            {
                var selectedBarcode = barcodes.FirstOrDefault(x => x.Unit == defaultUnit.Name);
                if (selectedBarcode != null)
                {
                    unitBarcode = selectedBarcode.Barcode;
                }

            }


            // One entry is always returned; with no default package or no matching barcode its
            // value is null.
            result.Add(new BuildInOrderProductInformation(BuildInOrderProductInformationType.DefautUnitBarcode, null, unitBarcode));

            return result;
        }
    }
}
