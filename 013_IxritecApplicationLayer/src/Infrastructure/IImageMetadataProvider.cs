/*
 * Reads a nullable orientation and a string dictionary of metadata from image bytes, and writes
 * such a dictionary to an image file given by its path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Infrastructure
{
    public interface IImageMetadataProvider
    {
        Task<int?> GetOrientationAsync(byte[] imageData);

        Task<Dictionary<string, string>> GetMetadataAsync(byte[] imageData);

        Task SetMetadataAsync(Dictionary<string, string> metadata, string filePath);
    }
}
