/*
 * Pairs a file document with the asynchronous action that downloads it and the token source that
 * can stop that action. Cancel signals the token at most once. Finished marks the task as done and
 * disposes the source, after which Cancel does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    internal class DownloadTask
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private bool _isCanceled;

        internal DownloadTask(SalesFolderFileDocument salesFolderDocument, [NotNull] Func<Task> downloadAction, CancellationTokenSource cancellationTokenSource)
        {
            _isCanceled = false;
            _cancellationTokenSource = cancellationTokenSource;
            SalesFolderDocument = salesFolderDocument;
            DownloadAction = downloadAction;
        }

        public SalesFolderFileDocument SalesFolderDocument { get; private set; }

        public Func<Task> DownloadAction { get; private set; }

        public void Cancel()
        {
            if (_isCanceled == false)
            {
                _isCanceled = true;

                _cancellationTokenSource.Cancel();
            }
        }

        public void Finished()
        {
            // Setting the flag here keeps a later Cancel from calling into the already disposed
            // token source.
            _isCanceled = true;

            _cancellationTokenSource.Dispose();
        }
    }
}
