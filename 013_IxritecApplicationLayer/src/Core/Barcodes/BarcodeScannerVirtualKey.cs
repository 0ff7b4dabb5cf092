namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    /// <summary>
    /// Virtual key code of a key the barcode scanner sends; values are the platform key codes.
    /// </summary>
    public enum BarcodeScannerVirtualKey
    {
        None = 0,
        Enter = 13
    }
}
