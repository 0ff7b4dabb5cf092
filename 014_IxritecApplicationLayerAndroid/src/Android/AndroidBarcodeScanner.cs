using Ixritec.ApplicationLayer.Core.Barcodes;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Represents a class that scans information from barcodes (Android implementation).
    /// </summary>
    class AndroidBarcodeScanner : BarcodeScanner
    {
    }
}
