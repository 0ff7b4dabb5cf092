/*
 * Builds barcodes from keystrokes that a subclass passes in through OnKeyDown and OnKeyUp. Keys
 * that arrive within a second of each other count as one scan, which Enter ends, and the finished
 * text is raised as BarcodeScanned. Subclasses supply focus detection, shift detection and
 * key-to-char conversion. When UseOnlyHwKeyboard is set and no text box has focus, keys are
 * forwarded as KeyboardKeyPressed instead. The buffer, the shift flag and the stopwatch are state
 * shared between the key-down and key-up calls.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    using System;
    using System.Diagnostics;

    public abstract class BarcodeScanner : IBarcodeScanner
    {
        #region Constants
        /// <summary>
        /// Maximum gap in milliseconds between key-downs for them to count as one scan.
        /// </summary>
        private const int SpaceBetweenCharacterReceived = 1000;
        #endregion
        #region Fields and properties
        private readonly Stopwatch _timer = new Stopwatch();
        /// <summary>
        /// Characters gathered for the scan in progress; emptied by ResetFields after each Enter.
        /// </summary>
        private string _result = string.Empty;
        private bool _shiftDown;
        #endregion
        #region Methods
        public event EventHandler<string> BarcodeScanned;
        public event EventHandler<BarcodeScannerVirtualKey> KeyboardKeyPressed;

        public virtual void Activate()
        {

        }

        public virtual void Deactivate()
        {
        }

        protected abstract bool ExistsSomeFocusedTextBoxElement();
        protected abstract bool IsShiftDown(uint scanCode);
        protected abstract char ConvertReceivedKeyToChar(BarcodeScannerVirtualKey key, uint scanCode, bool isShiftDown);

        public bool UseOnlyHwKeyboard { get; set; }

        protected void OnKeyDown(BarcodeScannerEventArgs e)
        {
            this.WindowKeyDown(e);
        }

        protected void OnKeyUp(BarcodeScannerEventArgs e)
        {
            this.WindowKeyUp(e);
        }

        /// <summary>
        /// Raises BarcodeScanned directly, skipping the keystroke buffer and its length and focus
        /// checks.
        /// </summary>
        public void SetScannedBarcode(string scannedBarcode)
        {
            this.HandleOnBarcodeReceived(scannedBarcode);
        }

        protected virtual void OnKeyboardKeyPressed(BarcodeScannerVirtualKey e)
        {
            this.KeyboardKeyPressed?.Invoke(this, e);
        }

        private void WindowKeyUp(BarcodeScannerEventArgs args)
        {
            if (this.IsShiftDown(args.ScanCode))
            {
                this._shiftDown = false;
            }
        }

        private void HandleOnBarcodeReceived(string scannedBarcode)
        {
            this.BarcodeScanned?.Invoke(this, scannedBarcode);
        }

        private void WindowKeyDown(BarcodeScannerEventArgs args)
        {
            if (this.UseOnlyHwKeyboard && !this.ExistsSomeFocusedTextBoxElement())
            {
                this.OnKeyboardKeyPressed(args.Key);
            }
            else
            {
                if (this.IsShiftDown(args.ScanCode))
                {
                    // A shift key-down only sets the flag and returns, so it neither adds a
                    // character nor restarts the timer.
                    this._shiftDown = true;
                    return;
                }
                else if (this._timer.ElapsedMilliseconds <= SpaceBetweenCharacterReceived)
                {
                    // Keys within 1000 ms continue the scan; the first key also lands here, since
                    // the idle stopwatch reads 0.
                    if (args.Key == BarcodeScannerVirtualKey.Enter)
                    {
                        // At least six characters are required, so a 5-character buffer followed
                        // by Enter is dropped; the buffer is reset either way.
                        if (this._result.Length > 5 && !this.ExistsSomeFocusedTextBoxElement())
                        {
                            this.HandleOnBarcodeReceived(this._result);
                        }

                        this.ResetFields();
                    }
                    else
                    {
                        this._result += this.ConvertReceivedKeyToChar(args.Key, args.ScanCode, this._shiftDown);
                    }
                }
                else
                {
                    // After a longer pause the old buffer is discarded and this key starts a new
                    // one.
                    this._result = this.ConvertReceivedKeyToChar(args.Key, args.ScanCode, this._shiftDown).ToString();
                }

                this._timer.Restart();
            }
        }

        private void ResetFields()
        {
            this._result = string.Empty;
            this._shiftDown = false;
            this._timer.Restart();
        }
        #endregion
    }

    /// <summary>
    /// Key plus hardware scan code, passed by subclasses to OnKeyDown and OnKeyUp.
    /// </summary>
    public class BarcodeScannerEventArgs
    {
        public BarcodeScannerEventArgs(BarcodeScannerVirtualKey key, uint scanCode)
        {
            this.Key = key;
            this.ScanCode = scanCode;
        }

        internal BarcodeScannerVirtualKey Key { get; private set; }

        internal uint ScanCode { get; private set; }
    }
}
