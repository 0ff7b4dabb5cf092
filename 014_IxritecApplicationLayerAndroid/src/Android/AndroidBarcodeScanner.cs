using Ixritec.ApplicationLayer.Core.Barcodes;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Represents a class that scans information from barcodes (Android implementation).
    /// </summary>
    class AndroidBarcodeScanner : BarcodeScanner
    {
        // Android key codes (KeyEvent.KEYCODE_*) that the key events carry as scan codes.
        private const uint KeyCodeShiftLeft = 59;
        private const uint KeyCodeShiftRight = 60;
        private const uint KeyCode0 = 7;
        private const uint KeyCode9 = 16;
        private const uint KeyCodeA = 29;
        private const uint KeyCodeZ = 54;

        private static readonly System.Collections.Generic.Dictionary<uint, char> OtherKeys = new System.Collections.Generic.Dictionary<uint, char>
        {
            { 55, ',' }, { 56, '.' }, { 62, ' ' }, { 69, '-' }, { 70, '=' }, { 76, '/' }, { 81, '+' }
        };

        /// <summary>
        /// Text boxes live in the web view, which does not report its focus here.
        /// </summary>
        protected override bool ExistsSomeFocusedTextBoxElement()
        {
            return false;
        }

        /// <summary>
        /// Returns true only for the shift key's own scan code, left or right.
        /// </summary>
        protected override bool IsShiftDown(uint scanCode)
        {
            return scanCode == KeyCodeShiftLeft || scanCode == KeyCodeShiftRight;
        }

        protected override char ConvertReceivedKeyToChar(BarcodeScannerVirtualKey key, uint scanCode, bool isShiftDown)
        {
            if (scanCode >= KeyCode0 && scanCode <= KeyCode9)
            {
                // Codes 7 to 16 run in digit order, so code 10 gives '3'.
                return (char)('0' + (scanCode - KeyCode0));
            }

            if (scanCode >= KeyCodeA && scanCode <= KeyCodeZ)
            {
                // Codes 29 to 54 follow alphabetical order, so 31 gives 'c', or 'C' while shift is
                // held.
                var letter = (char)('a' + (scanCode - KeyCodeA));
                return isShiftDown ? char.ToUpperInvariant(letter) : letter;
            }

            // Punctuation and space come from OtherKeys. Any other code falls back to the virtual
            // key's numeric value cast to a char.
            return OtherKeys.TryGetValue(scanCode, out var character) ? character : (char)key;
        }
    }
}
