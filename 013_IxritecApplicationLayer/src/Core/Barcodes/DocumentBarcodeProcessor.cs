/*
 * Abstract barcode processor base that passes the scanner, audio player and keyboard flag through,
 * with the base's fourth argument fixed to false.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    public abstract class DocumentBarcodeProcessor<T> : BarcodeProcessor<T>
    {
        internal DocumentBarcodeProcessor(IBarcodeScanner barcodeScanner, IAudioPlayer audoPlayer, bool useOnlyHwKeyboard) : base(barcodeScanner, audoPlayer, useOnlyHwKeyboard, false)
        {
        }
    }
}
