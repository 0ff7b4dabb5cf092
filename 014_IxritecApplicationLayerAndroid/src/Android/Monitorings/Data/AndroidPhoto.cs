/*
 * Wraps raw JPEG bytes and produces resized copies whose long side fits a requested size. Scaling
 * decodes the bytes into a bitmap and applies one factor to both sides, which keeps the aspect
 * ratio. It then rotates the pixels by the EXIF orientation, read through the session's metadata
 * provider, and re-encodes as JPEG. The quality is instance state: the two-argument ScaleAsync
 * changes it for all later calls.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Android.Media;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Android.Android.Monitorings.Data
{
    /// <summary>
    ///  Represents a photo.
    /// </summary>
    public class AndroidPhoto : IPhoto
    {
        private int _jpegImageQuality = 80;

        public AndroidPhoto(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// Gets the photo data.
        /// </summary>
        /// <value>
        /// The photo data.
        /// </value>
        public byte[] Data { get; }

        /// <summary>
        /// Scales the long side of photograph to requested size
        /// </summary>
        /// <param name="longSide">The long side.</param>
        /// <returns>Scaled photograph data</returns>
        public async Task<byte[]> ScaleAsync(int longSide)
        {
            return await ResizeImageAndroidAsync(Data, longSide);
        }

        /// <summary>
        /// Scales the long side of photograph to requested size
        /// </summary>
        /// <param name="longSide">The long side.</param>
        /// <param name="imageQuality">Quality of compression when resizing</param>
        /// <returns>Scaled photograph data</returns>
        public async Task<byte[]> ScaleAsync(int longSide, double imageQuality)
        {
            // A fraction becomes a percentage, for example 0.85 becomes 85, and the value stays
            // set after this call returns.
            _jpegImageQuality = Convert.ToInt32(imageQuality * 100);
            return await ScaleAsync(longSide);
        }

        private async Task<byte[]> ResizeImageAndroidAsync(byte[] imageData, int longSide)
        {
            byte[] resizedImage;

            using Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            // The factor is the requested long side over the image's longer side: a 4000 by 3000
            // image with longSide 1000 gives 0.25 and scales to 1000 by 750.
            var aspectRatio = Convert.ToDouble(longSide) / (originalImage.Width > originalImage.Height ? originalImage.Width : originalImage.Height);

            // Capping at 1 means images are never enlarged, only shrunk or kept at their size.
            aspectRatio = Math.Min(aspectRatio, 1.0);

            // Only when no shrinking is needed and quality is 100 are the original bytes returned
            // as they are, unrotated; otherwise the image is re-encoded even at its original size.
            if (aspectRatio >= 1 && _jpegImageQuality == 100)
            {
                return imageData;
            }

            var newWidth = originalImage.Width * aspectRatio;
            var newHeight = originalImage.Height * aspectRatio;

            using Bitmap processedImage = await ProcessImageAsync(imageData, originalImage, (int)newWidth, (int)newHeight);

            using (var ms = new MemoryStream())
            {
                processedImage.Compress(Bitmap.CompressFormat.Jpeg, _jpegImageQuality, ms);
                resizedImage = ms.ToArray();
            }

            return resizedImage;
        }

        private static async Task<int> GetCurrentOrientationAsync(byte[] imageData)
        {
            var provider = ApplicationSessionContext.Instance.ImageMetadataProvider;
            return (await provider!.GetOrientationAsync(imageData)
                   ?? ExifInterface.OrientationNormal);
        }

        private static async Task<Bitmap> ProcessImageAsync(byte[] imageData, Bitmap originalImage, int width, int height)
        {
            int orientation = await GetCurrentOrientationAsync(imageData);

            // Scaling happens before rotation, so a 90 or 270 degree turn swaps the final width
            // and height.
            var rotatedOriginalImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);

            Matrix rotationMatrix = new Matrix();

            // Only the three plain rotations are handled; other orientation values leave the
            // matrix as identity.
            if (orientation == ExifInterface.OrientationRotate90)
            {
                rotationMatrix.PostRotate(90);
            }
            else if (orientation == ExifInterface.OrientationRotate270)
            {
                rotationMatrix.PostRotate(270);
            }
            else if (orientation == ExifInterface.OrientationRotate180)
            {
                rotationMatrix.PostRotate(180);
            }

            var result = Bitmap.CreateBitmap(rotatedOriginalImage, 0, 0, rotatedOriginalImage.Width, rotatedOriginalImage.Height, rotationMatrix, false);

            // Android may return the source bitmap from either call, so the intermediate is freed
            // only when it is neither the returned result nor the original, which the caller
            // disposes.
            if (!ReferenceEquals(rotatedOriginalImage, result) && !ReferenceEquals(rotatedOriginalImage, originalImage))
            {
                rotatedOriginalImage.Recycle();
                rotatedOriginalImage.Dispose();
            }

            return result;

        }
    }
}
