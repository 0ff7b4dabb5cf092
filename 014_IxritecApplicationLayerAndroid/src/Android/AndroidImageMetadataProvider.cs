/*
 * Reads and writes image metadata for JPEG photos on Android. GetMetadataAsync flattens every
 * metadata directory found by MetadataExtractor into one tag-name-to-description dictionary.
 * GetOrientationAsync reads the Orientation description from that dictionary and maps it through
 * the inherited Orientations table. SetMetadataAsync writes attributes back into a file through
 * Android's ExifInterface. Read and write failures are logged as notices instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MetadataExtractor;
using DalleZo.Core.Implementations.Logging;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Image metadata provider which works with Android image (JPEG) metadata format.
    /// </summary>
    /// <seealso cref="ImageMetadataProvider" />
    class AndroidImageMetadataProvider : ImageMetadataProvider
    {
        /// <summary>
        /// Gets the image orientation represented by EXIF constant.
        /// </summary>
        /// <param name="imageData">The image data.</param>
        /// <returns>EXIF image orientation constant wrapped as nullable integer, or <see langword="null" /> if orientation is unknown.</returns>
        public override async Task<int?> GetOrientationAsync(byte[] imageData)
        {
            int? result = null;

            var metadataDictionary = await GetMetadataAsync(imageData);

            // A missing Orientation tag is looked up as an empty string rather than raising a key
            // error, and any description not found in Orientations yields null.
            string orientationFromMetadata = metadataDictionary.ContainsKey("Orientation") ? metadataDictionary["Orientation"] : string.Empty;

            if (Orientations.ContainsKey(orientationFromMetadata))
            {
                result = Orientations[orientationFromMetadata];
            }

            return result;
        }

        public override async Task<Dictionary<string, string>> GetMetadataAsync(byte[] imageData)
        {
            var allMetadata = new Dictionary<string, string>();

            try
            {
                using var memoryStream = new MemoryStream(imageData);
                memoryStream.Position = 0;

                IEnumerable<MetadataExtractor.Directory> directories = ImageMetadataReader.ReadMetadata(memoryStream);

                foreach (var directory in directories)
                {
                    foreach (var tag in directory.Tags)
                    {
                        // Tag names can repeat across directories; the first directory read wins
                        // and later duplicates are dropped.
                        if (!allMetadata.ContainsKey(tag.Name))
                        {
                            allMetadata.Add(tag.Name, tag.Description);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a read failure the tags gathered before the exception are still returned, so
                // callers may receive an empty or partial dictionary.
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync(ex.Message);
            }

            return allMetadata;
        }

        public override async Task SetMetadataAsync(Dictionary<string, string> metadata, string filePath)
        {
            try
            {
                var exif = new global::Android.Media.ExifInterface(filePath);

                foreach (var (exifTag, tagValue) in metadata)
                {
                    exif.SetAttribute(exifTag, tagValue);
                }
                // Attributes are saved in one write after all are set; an exception from any
                // SetAttribute skips the save, so the file is left untouched.
                exif.SaveAttributes();
            }
            catch (Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync(ex.Message);
            }
        }
    }
}
