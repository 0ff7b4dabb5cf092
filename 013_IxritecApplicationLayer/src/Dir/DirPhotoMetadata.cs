/*
 * Settable property bag pairing a photo's upload file path with its id, axis values and cropped
 * flag.
 */
using System;
using Newtonsoft.Json;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class DirPhotoMetadata
    {
        public string UploadFilePath { get; set; }
        public Guid PhotoId { get; set; }
        public int PhotoAxisY { get; set; }
        public int PhotoAxisX { get; set; }

        public bool IsCropped { get; set; }
    }
}
