/*
 * Creates Android photo wrappers around raw image bytes for code that depends on IPhotoFactory.
 */
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Android.Android.Monitorings.Data
{
    public class AndroidPhotoFactory : IPhotoFactory
    {
        public IPhoto Create(byte[] data)
        {
            return new AndroidPhoto(data: data);
        }
    }
}
