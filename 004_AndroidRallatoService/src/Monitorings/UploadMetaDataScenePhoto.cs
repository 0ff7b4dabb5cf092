using DalleZo.BlobSynchronization.Core;

namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// One photo of a scene ready for upload with its crop flag.
    /// </summary>
    internal struct UploadMetaDataScenePhoto
    {
        internal BlobDirScenePhoto Photo { get; set; }
        internal bool IsCropped { get; set; }
    }
}
