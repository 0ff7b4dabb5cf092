/*
 * Wraps a business-layer monitoring scene and asks the shared session's directory uploader for
 * stitched-photo request details. The upload presenter type picks which uploader overload is
 * called. Background mode passes the stored stitched-photo URL, while foreground mode passes the
 * answer, scene-type and scene internal ids. Any exception is logged and turned into an OtherError
 * result.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class MonitoringResultScene
    {
        private Ixritec.BusinessLayer.Monitorings.MonitoringScene _monitoringScene;

        public MonitoringResultScene(Ixritec.BusinessLayer.Monitorings.MonitoringScene monitoringScene)
        {
            _monitoringScene = monitoringScene;
        }

        public bool HasHeatMap
        {
            get { return !string.IsNullOrEmpty(_monitoringScene.HeatMapUrl); }
        }

        public bool HasStitchedPhoto
        {
            get { return !string.IsNullOrEmpty(_monitoringScene.StitchedPhotoUrl); }
        }

        public async Task<StitchedPhotoRequestDetails> GetStitchedPhotoRequestDetailsAsync()
        {
            // The result stays null when the presenter type matches neither Background nor
            // Foreground, so callers can receive null.
            StitchedPhotoRequestDetails result = null;
            try
            {
                // The presenter type is logged before branching so the chosen path can be traced
                // in the log.
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync
                    (
                        string.Format
                        (
                            "GetStitchedPhotoRequestDetailsAsync Dir type : {0}",
                            ApplicationSessionContext.Instance.UploadDirDataPresenter.Type
                        )
                    );
                if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background))
                {
                    // In background mode the photo is identified by its URL alone.
                    result = await ApplicationSessionContext.Instance.DirUploader.GetStitchedPhotoRequestDetailsAsync
                        (
                            _monitoringScene.StitchedPhotoUrl
                        );
                }
                else if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
                {
                    // In foreground mode it is identified by three internal ids instead of the
                    // URL.
                    result = await ApplicationSessionContext.Instance.DirUploader.GetStitchedPhotoRequestDetailsAsync
                        (
                            _monitoringScene.MonitoringAnswerInternalId,
                            _monitoringScene.MonitoringSceneType.MonitoringSceneTypeInternalId,
                            _monitoringScene.MonitoringSceneInternalId
                        );
                }
            }
            catch (System.Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync
                    (
                        string.Format("GetStitchedPhotoRequestDetailsAsync exception: {0}", ex.ToString())
                    );
                // Exceptions do not escape this method; each one becomes an OtherError result, so
                // callers check Result rather than catching.
                result = new StitchedPhotoRequestDetails
                {
                    Result = StitchedPhotoUriRequestResult.OtherError
                };
            }
            return result;
        }
    }
}
