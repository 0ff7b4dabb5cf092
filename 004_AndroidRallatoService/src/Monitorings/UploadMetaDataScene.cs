/*
 * Holds one scene as built by UploadMetaData.GetScenes: its id, its photos with crop flags, and an
 * optional stitched photo.
 */
using System;
using System.Collections.Generic;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal struct UploadMetaDataScene
    {
        internal Guid SceneId { get; set; }
        internal BlobDirStitchedPhoto StitchedPhoto { get; set; }
        internal List<UploadMetaDataScenePhoto> Photos { get; set; }
    }
}
