/*
 * Wraps a business-layer barcode record. Callers can read its barcode text and unit, and can get
 * an image of the barcode from the session-wide barcode generator.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductBarcode
    {
        private readonly Ixritec.BusinessLayer.Products.ProductBarcode _productBarcode;

        internal ProductBarcode(Ixritec.BusinessLayer.Products.ProductBarcode productBarcode)
        {
            _productBarcode = productBarcode;
        }

        public string Barcode
        {
            get { return _productBarcode.Barcode; }
        }

        public string Unit
        {
            get { return _productBarcode.Unit; }
        }

        /// <summary>
        /// With no arguments the image is 300 by 300 with a margin of 30. Only the barcode text
        /// goes to the generator; the unit plays no part in the image.
        /// </summary>
        public async Task<byte[]> GetBarcodeImageAsync(int width = 300, int height = 300, int margin = 30)
        {
            return await ApplicationSessionContext.Instance.BarcodeGenerator.GetBarcodeAsync(_productBarcode.Barcode, width, height, margin);
        }
    }
}
