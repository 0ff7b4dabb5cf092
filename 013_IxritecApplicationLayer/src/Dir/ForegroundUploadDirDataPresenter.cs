/*
 * Wraps the session's shared directory uploader for a foreground caller: it counts pending files,
 * starts an upload only when the network is reported available, cancels, and relays the uploader's
 * per-file progress events onto the UI context. The constructor subscribes to the uploader's
 * FileUploading event and Dispose unsubscribes, so an instance that is never disposed stays
 * referenced by the uploader and keeps receiving events.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Dir
{
    public class ForegroundUploadDirDataPresenter : UploadDirDataPresenter
    {
        internal ForegroundUploadDirDataPresenter()
        {
            ApplicationSessionContext.Instance.DirUploader.FileUploading += this.HandleOnDirUploaderOnFileUploading;
        }

        public event EventHandler<DirFilesUploadingEventHandler> FileUploading;

        public override UploadDirDataPresenterType Type => UploadDirDataPresenterType.Foreground;

        public async Task<int> GetFileCountAsync()
        {
            return await ApplicationSessionContext.Instance.DirUploader.GetFileCountAsync();
        }

        public async Task<UploadDirFilesResult> UploadFilesAsync()
        {
            UploadDirFilesResult result;
            // With no network the uploader is never called and InternetNotAvailable is returned at
            // once.
            if (ApplicationLayer.Core.NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                result = await ApplicationSessionContext.Instance.DirUploader.UploadSubmitFilesAsync();
            }
            else
            {
                result = UploadDirFilesResult.InternetNotAvailable;
            }

            return result;
        }

        public void CancelCurrentlyUploading()
        {
            ApplicationSessionContext.Instance.DirUploader.CancelUploading();
        }

        #region Event Handlers

        public override void Dispose()
        {
            ApplicationSessionContext.Instance.DirUploader.FileUploading -= this.HandleOnDirUploaderOnFileUploading;
        }

        /// <summary>
        /// Runs on whatever thread the uploader raises its event on and forwards the same event
        /// data, with this presenter as sender.
        /// </summary>
        private void HandleOnDirUploaderOnFileUploading(object sender, DirFilesUploadingEventHandler e)
        {
            // The null check avoids posting work to the UI context when nobody listens; inside the
            // posted action the event is read again with ?. because subscribers may detach before
            // it runs.
            if (this.FileUploading != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { this.FileUploading?.Invoke(this, e); });
            }
        }

        #endregion
    }
}
