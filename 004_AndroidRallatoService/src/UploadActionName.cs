/*
 * Action names sent as the second argument of UploadManager's broadcast, each paired with the
 * matching XML payload.
 */
namespace AndroidRallatoService
{
    internal class UploadActionName
    {
        internal const string SceneTypeUploaded = "ixritec.rallato.client.sceneTypeUploaded";
        internal const string MonitoringProgressChanged = "ixritec.rallato.client.monitoringProgress";
    }
}
