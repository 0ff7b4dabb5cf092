namespace Ixritec.ApplicationLayer.PosMaterials
{
    /// <summary>
    /// Carries the POS material that a barcode scan found for a pickup movement.
    /// </summary>
    public class BarcodeScannerPickupProductFoundEventArgs
    {
        public BarcodeScannerPickupProductFoundEventArgs(PosMaterial posMaterial)
        {
            PosMaterial = posMaterial;
        }

        public PosMaterial PosMaterial { get; private set; }
    }
}
