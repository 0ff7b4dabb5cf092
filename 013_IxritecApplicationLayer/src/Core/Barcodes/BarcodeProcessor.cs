namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Turns scanned barcodes into lookups, plays a sound for the outcome, and raises UI events. It
    /// counts in-flight scans so callers can wait for them to finish.
    /// </summary>
    public abstract class BarcodeProcessor<T>
    {
        #region Constants
        private const string ScannerSuccessAudioFile = "scanner_success.wav";
        private const string ScannerNotIdentifiedAudioFile = "scanner_notInFilter.wav";
        private const string ScannerNotFoundAudioFile = "scanner_notFound.wav";
        #endregion
        #region Fields and Properties
        private readonly IBarcodeScanner _barcodeScanner;
        private readonly IAudioPlayer _audioPlayer;
        private readonly object _syncKey;
        private int _operationCount;
        private TaskCompletionSource<bool> _waitForAllOperationFinishedTaskCompletionSource;
        private bool _ocbMode;
        #endregion
        #region Construction
        /// <summary>
        /// In OCB mode the scanner is deactivated and no handlers are attached;
        /// StartBarcodeScanning must be called explicitly later.
        /// </summary>
        internal BarcodeProcessor(IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer, bool useOnlyHwKeyboard, bool ocbMode = false)
        {
            this._barcodeScanner = barcodeScanner;
            this._audioPlayer = audioPlayer;
            barcodeScanner.UseOnlyHwKeyboard = useOnlyHwKeyboard;
            this._ocbMode = ocbMode;
            if (!ocbMode)
            {
                this._barcodeScanner.Activate();
                this.StartBarcodeScanning();
            }
            else
            {
                this._barcodeScanner.Deactivate();
            }

            this._operationCount = 0;
            this._syncKey = new object();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Event raised after a scanned barcode is not found.
        /// </summary>
        public event EventHandler ItemNotFound;
        /// <summary>
        /// Event raised after a item not identified correctly.
        /// </summary>
        public event EventHandler ItemNotIdentified;

        /// <summary>
        /// Event raised after multiple items are found.
        /// </summary>
        public event EventHandler<MultipleItemsDetectedArgs<T>> MultipleItemsFound;

        /// <summary>
        /// Event raised after a item is detected correctly.
        /// </summary>
        public event EventHandler<ItemDetectedArgs<T>> ItemFound;

        /// <summary>
        /// Event raised after a handheld key is pressed.
        /// </summary>
        public event EventHandler<BarcodeScannerVirtualKey> KeyboardKeyPressed;

        /// <summary>
        /// Starts listening input barcode scanning
        /// </summary>
        public void StartBarcodeScanning()
        {
            // Detaching before attaching keeps repeated calls from subscribing the handler twice.
            this._barcodeScanner.BarcodeScanned -= this.HandleOnBarcodeScanned;
            this._barcodeScanner.BarcodeScanned += this.HandleOnBarcodeScanned;

            this._barcodeScanner.KeyboardKeyPressed -= this.HandleOnKeyboardKeyPressed;
            this._barcodeScanner.KeyboardKeyPressed += this.HandleOnKeyboardKeyPressed;
        }

        /// <summary>
        /// Stops listening barcode scanning
        /// </summary>
        public void StopBarcodeScanning()
        {
            this._barcodeScanner.BarcodeScanned -= this.HandleOnBarcodeScanned;
            this._barcodeScanner.KeyboardKeyPressed -= this.HandleOnKeyboardKeyPressed;
        }

        /// <summary>
        /// Process a item detected and returns a task to wait for.
        /// </summary>
        /// <param name="product">Item detected.</param>
        /// <returns>Awaitable task.</returns>
        protected abstract Task ProcessItemAsync(T product);

        /// <summary>
        /// Waiting until last operation completed.
        /// </summary>
        /// <returns>Task</returns>
        public async Task WaitForAllOperationFinishedAsync()
        {
            // All waiters share one completion source, created lazily under the lock and completed
            // when the count returns to zero. When nothing is in flight, the method returns at
            // once.
            TaskCompletionSource<bool> task = null;
            lock (this._syncKey)
            {
                if (this._operationCount > 0)
                {
                    if (this._waitForAllOperationFinishedTaskCompletionSource == null)
                    {
                        this._waitForAllOperationFinishedTaskCompletionSource = new TaskCompletionSource<bool>();
                    }

                    task = this._waitForAllOperationFinishedTaskCompletionSource;
                }
            }

            if (task != null)
            {
                const int Timeout = 60000;
                var taskTimeout = task.Task;
                // Waits up to 60 seconds; if scans are still running by then, it throws rather
                // than blocking forever.
                await Task.WhenAny(taskTimeout, Task.Delay(Timeout));
                if (!taskTimeout.IsCompleted)
                {
                    throw new Exception("Barcode WaitForAllOperationFinishedAsync is not completed.");
                }
            }
        }

        public void Dispose()
        {
            this.StopBarcodeScanning();
        }

        protected void OnItemNotIdentified()
        {
            // Events are posted to the UI context, so handlers run there and after this method
            // returns.
            ApplicationSessionContext.Instance.PostInUiContext(() => this.ItemNotIdentified?.Invoke(this, EventArgs.Empty));
        }

        protected virtual void OnItemFound(T item)
        {
            ApplicationSessionContext.Instance.PostInUiContext(() => this.ItemFound?.Invoke(this, new ItemDetectedArgs<T>(item)));
        }

        protected abstract Task<BarcodeScanResult<T>> GetBarcodeScanResult(string barcode);

        protected virtual void OnKeyboardKeyPressed(BarcodeScannerVirtualKey e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(() => this.KeyboardKeyPressed?.Invoke(this, e));
        }

        /// <summary>
        /// async void because it is an event handler, so exceptions from lookup, audio or
        /// processing are not returned to a caller. They are caught here, and the count is always
        /// decremented so waiters are released.
        /// </summary>
        private async void HandleOnBarcodeScanned(object sender, string barcode)
        {
            lock (this._syncKey)
            {
                this._operationCount++;
            }

            try
            {
            var result = await this.GetBarcodeScanResult(barcode);
            if (result.BarcodeFound)
            {
                // A null item list is treated as empty, which counts as not identified.
                var identifiedItems = (result.IdentifiedItems ?? new T[] { }).ToArray();
                if (identifiedItems.Count() == 1)
                {
                    var foundItem = identifiedItems.First();

                    // Playing a success audio.
                    await this.PlaySuccessAudio();

                    // Waiting for process item.
                    await this.ProcessItemAsync(foundItem);

                    this.OnItemFound(foundItem);
                }
                else if (identifiedItems.Count() > 1)
                {
                    // Playing a success audio.
                    await this.PlayMultipleSuccessAudio();

                    this.OnMultipleItemsFound(identifiedItems);
                }
                else if (!identifiedItems.Any())
                {
                    // Playing a error audio.
                    await this.PlayNotIdentifiedAudio();

                    // Process Item Not Identified.
                    this.OnItemNotIdentified();
                }
            }
            else
            {
                // Playing a error audio.
                await this.PlayNotFoundAudio();

                this.OnNoItemFound();
            }
            }
            catch (Exception)
            {
                // An async void handler has no caller to receive the exception; the scan ends
                // without an outcome event.
            }
            finally
            {
                lock (this._syncKey)
                {
                    this._operationCount--;
                    // Only the last scan to finish releases waiters. The source is then cleared so
                    // later waits create a new one.
                    if (this._operationCount == 0 && this._waitForAllOperationFinishedTaskCompletionSource != null)
                    {
                        this._waitForAllOperationFinishedTaskCompletionSource.TrySetResult(true);
                        this._waitForAllOperationFinishedTaskCompletionSource = null;
                    }
                }
            }
        }

        private async Task PlayMultipleSuccessAudio()
        {
            await this._audioPlayer.Play(ScannerSuccessAudioFile, 2);
        }

        private async Task PlaySuccessAudio()
        {
            await this._audioPlayer.Play(ScannerSuccessAudioFile, 1);
        }

        private async Task PlayNotIdentifiedAudio()
        {
            await this._audioPlayer.Play(ScannerNotIdentifiedAudioFile, 1);
        }

        private async Task PlayNotFoundAudio()
        {
            await this._audioPlayer.Play(ScannerNotFoundAudioFile, 1);
        }

        private void OnNoItemFound()
        {
            ApplicationSessionContext.Instance.PostInUiContext(() => this.ItemNotFound?.Invoke(this, EventArgs.Empty));
        }

        private void OnMultipleItemsFound(IEnumerable<T> items)
        {
            ApplicationSessionContext.Instance.PostInUiContext(() => this.MultipleItemsFound?.Invoke(this, new MultipleItemsDetectedArgs<T>(items, this.ProcessItemAsync)));
        }

        private void HandleOnKeyboardKeyPressed(object sender, BarcodeScannerVirtualKey e)
        {
            this.OnKeyboardKeyPressed(e);
        }
        #endregion
    }
}
