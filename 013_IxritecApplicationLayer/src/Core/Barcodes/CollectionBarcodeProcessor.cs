/*
 * Barcode processor that never uses hardware-keyboard-only mode and can post a selected item to
 * SelectProductNeeded listeners on the UI context.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    using System;

    public abstract class CollectionBarcodeProcessor<T> : BarcodeProcessor<T>
    {
        #region Construction
        internal CollectionBarcodeProcessor(IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer, bool ocbMode = false)
            : base(barcodeScanner, audioPlayer, false, ocbMode)
        {
            
        }
        #endregion
        /// <summary>
        /// Event raised after a product is selected correctly.
        /// </summary>
        public event EventHandler<T> SelectProductNeeded;
        protected virtual void HandleOnSelectedItemChanged(T selectedItem)
        {
            // The handler is copied before the null check, so the posted lambda calls the
            // subscribers present at this moment.
            var handler = this.SelectProductNeeded;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, selectedItem));
            }
        }
    }
}
