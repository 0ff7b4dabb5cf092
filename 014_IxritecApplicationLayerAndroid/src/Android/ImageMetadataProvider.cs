/*
 * Gives the Android image metadata providers a shared lookup from orientation descriptions to the
 * numbers 1 to 8, and leaves the reading, listing and writing of metadata to each subclass.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Base of the image metadata providers: maps the orientation descriptions of the metadata
    /// reader to the EXIF orientation constants.
    /// </summary>
    abstract class ImageMetadataProvider : IImageMetadataProvider
    {
        /// <summary>
        /// Keys are matched as whole strings, so a description that differs in any character,
        /// letter case or spacing finds no entry.
        /// </summary>
        protected static readonly Dictionary<string, int> Orientations = new Dictionary<string, int>
        {
            { "Top, left side (Horizontal / normal)", 1 },
            { "Top, right side (Mirror horizontal)", 2 },
            { "Bottom, right side (Rotate 180)", 3 },
            { "Bottom, left side (Mirror vertical)", 4 },
            { "Left side, top (Mirror horizontal and rotate 270 CW)", 5 },
            { "Right side, top (Rotate 90 CW)", 6 },
            { "Right side, bottom (Mirror horizontal and rotate 90 CW)", 7 },
            { "Left side, bottom (Rotate 270 CW)", 8 }
        };

        public abstract Task<int?> GetOrientationAsync(byte[] imageData);

        public abstract Task<Dictionary<string, string>> GetMetadataAsync(byte[] imageData);

        /// <summary>
        /// Writes the given metadata into the file at filePath, not into a byte array like the two
        /// read methods.
        /// </summary>
        public abstract Task SetMetadataAsync(Dictionary<string, string> metadata, string filePath);
    }
}
