/*
 * Creates a new Android directory uploader, with its own upload manager, on each call.
 */
using Ixritec.ApplicationLayer.Dir;

namespace Ixritec.ApplicationLayer.Android.Android.Dir
{
    class AndroidDirUploaderFactory : IDirUploaderFactory
    {
        public IDirUploader Create()
        {
            return new AndroidDirUploader();
        }
    }
}
