/*
 * Produces resized copies of raw photo bytes for upload, choosing the size by
 * StandardizedPhotoResizingType. GetPhotoDataAsync builds an IPhoto converter from the session
 * PhotoFactory and calls ScaleAsync with a long-side size. For background DIR uploads it also
 * lowers the quality step by step until the result fits under a byte limit. Equality is based on
 * the byte content of the wrapped data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Dir;

namespace Ixritec.ApplicationLayer.Core
{
    public class StandardizedPhoto
    {
        private const int ImageDesiredLongSideSize = 1280;
        /// <summary>
        /// 3 × 1024 × 1024 = 3,145,728 bytes, the ceiling for background DIR photos.
        /// </summary>
        private const int MaxPhotoBytesForBackgroundDir = 1024 * 1024 * 3;
        private readonly byte[] _rawPhotoData;

        public StandardizedPhoto(byte[] rawPhotoData)
        {
            _rawPhotoData = rawPhotoData;
        }

        public static int StandardPhotoLongSide => ImageDesiredLongSideSize;

        public static int DirPhotoLongSide => ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) ? 3264 : 3264;

        public async Task<byte[]> GetPhotoDataAsync(StandardizedPhotoResizingType resizingType)
        {
            IPhoto photoConverter = ApplicationSessionContext.Instance.PhotoFactory.Create(_rawPhotoData);

            byte[] data;
            switch (resizingType)
            {
                case StandardizedPhotoResizingType.None:
                    // None returns the wrapped array itself, unscaled, although the converter was
                    // already created above.
                    data = _rawPhotoData;
                    break;

                case StandardizedPhotoResizingType.HighDefinition:
                    data = await photoConverter.ScaleAsync(ImageDesiredLongSideSize);
                    break;

                case StandardizedPhotoResizingType.DirDimension:
                    if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background))
                    {
                        var imageQuality = 1.0;
                        data = await photoConverter.ScaleAsync(DirPhotoLongSide, imageQuality);

                        // Quality starts at 1.0 and drops by 0.01 on each pass, with a warning
                        // logged each time. A 3.5 MB result is rescaled at 0.99, then 0.98, and so
                        // on, until it is at most 3,145,728 bytes.
                        while (data.Length > MaxPhotoBytesForBackgroundDir)
                        {
                            await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"DIR PhotoConverter Scale : imageQuality : {imageQuality}, bytes : {data.Length}");
                            imageQuality -= 0.01;
                            data = await photoConverter.ScaleAsync(DirPhotoLongSide, imageQuality);
                        }
                    }
                    else
                    {
                        data = await photoConverter.ScaleAsync(DirPhotoLongSide);
                    }
                    break;

                case StandardizedPhotoResizingType.DirThumbnail:
                    data = await photoConverter.ScaleAsync(250);
                    break;

                default:
                    // Any value outside the four handled cases, such as an integer cast to the
                    // enum, throws.
                    throw new System.IO.InvalidDataException($"Invalid {nameof(StandardizedPhotoResizingType)}");
            }

            return data;
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is StandardizedPhoto comparer)
            {
                // If either array is null, the answer is reference equality from object.Equals. If
                // both arrays are set, byte-by-byte content decides, so distinct instances with
                // equal bytes are equal.
                result = base.Equals(obj);

                if (_rawPhotoData != null && comparer._rawPhotoData != null)
                {
                    result = _rawPhotoData.SequenceEqual(comparer._rawPhotoData);
                }
            }

            return result;
        }

        internal bool HasData()
        {
            return (this._rawPhotoData != null);
        }
    }
}
