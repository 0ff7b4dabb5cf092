/*
 * Reference type holding a stitched photo's id and file path.
 */
using System;

namespace AndroidRallatoService.Monitorings
{
    internal class StitchedPhoto
    {
        internal Guid PhotoId { get; set; }
        internal string FilePath { get; set; }
    }
}
