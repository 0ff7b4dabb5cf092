namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    /// <summary>
    /// Carries the POS material that a barcode scan found for a POS audit.
    /// </summary>
    public class BarcodeScannerAuditProductFoundEventArgs
    {
        public BarcodeScannerAuditProductFoundEventArgs(PosMaterial posMaterial)
        {
            PosMaterial = posMaterial;
        }

        public PosMaterial PosMaterial { get; private set; }
    }
}
