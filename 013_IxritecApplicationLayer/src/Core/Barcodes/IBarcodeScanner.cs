using System;

namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    /// <summary>
    /// Scans arrive through BarcodeScanned between Activate and Deactivate. SetScannedBarcode
    /// passes a barcode in from outside the scanner.
    /// </summary>
    public interface IBarcodeScanner
    {
        /// <summary>
        /// If true, the BarcodeScanner uses only the HW keyboard input, does not open the display keyboard.
        /// </summary>
        bool UseOnlyHwKeyboard { get; set; }

        event EventHandler<string> BarcodeScanned;
        event EventHandler<BarcodeScannerVirtualKey> KeyboardKeyPressed;

        void Activate();
        void Deactivate();

        void SetScannedBarcode(string barcode);
    }
}
