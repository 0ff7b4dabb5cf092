/*
 * Groups a photo's upload file path, its upload URL and its data held as a string.
 */
using System;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class DirScenePhotoMetadata
    {
        public string UploadFilePath { get; set; }
        public Uri UploadUrl { get; set; }

        public string PhotoData { get; set; }

    }
}
