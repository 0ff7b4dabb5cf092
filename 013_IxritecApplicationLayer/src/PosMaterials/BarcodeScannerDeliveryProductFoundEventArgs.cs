namespace Ixritec.ApplicationLayer.PosMaterials
{
    /// <summary>
    /// Carries the POS material product that a barcode scan found for a delivery movement.
    /// </summary>
    public class BarcodeScannerDeliveryProductFoundEventArgs
    {
        public BarcodeScannerDeliveryProductFoundEventArgs(PosMaterialProduct product)
        {
            Product = product;
        }

        public PosMaterialProduct Product { get; private set; }
    }
}
