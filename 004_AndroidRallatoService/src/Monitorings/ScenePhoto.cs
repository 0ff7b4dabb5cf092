/*
 * Value type for one scene photo: id, file path, StitchX/StitchY and a crop flag. Copies are
 * independent.
 */
using System;

namespace AndroidRallatoService.Monitorings
{
    internal struct ScenePhoto
    {
        internal Guid PhotoId { get; set; }
        internal string FilePath { get; set; }
        internal int StitchX { get; set; }
        internal int StitchY { get; set; }
        internal bool IsCropped { get; set; }
    }
}
