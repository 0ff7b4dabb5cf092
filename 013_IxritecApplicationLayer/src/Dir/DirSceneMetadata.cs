/*
 * Identifies a scene by its Guid, a type number and a sequence number.
 */
using System;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class DirSceneMetadata
    {
        internal Guid SceneId { get; set; }
        internal int SceneTypeId { get; set; }
        internal int SceneSeqNo { get; set; }
    }
}
