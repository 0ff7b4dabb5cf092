/*
 * Value type grouping a scene id, its stitched photo and its photos. Copies share the same Photos
 * list.
 */
using System;
using System.Collections.Generic;

namespace AndroidRallatoService.Monitorings
{
    internal struct Scene
    {
        internal Guid SceneId { get; set; }
        internal StitchedPhoto StitchedPhoto { get; set; }
        internal List<ScenePhoto> Photos { get; set; }
    }
}
