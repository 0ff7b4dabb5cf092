/*
 * Carries a barcode lookup outcome: whether the barcode matched, and its items.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    using System.Collections.Generic;

    public class BarcodeScanResult<T>
    {
        internal bool BarcodeFound { get; set; }

        internal IEnumerable<T> IdentifiedItems { get; set; }
    }
}
