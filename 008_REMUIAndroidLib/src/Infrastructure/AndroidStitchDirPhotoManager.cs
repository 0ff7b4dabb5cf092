/*
 * Fulfils the stitch manager contract without doing any work: merging completes at once with the
 * type's default value, and deleting a session always reports false.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Dir;

namespace REMUI.Android.Lib.Infrastructure
{
    internal class AndroidStitchDirPhotoManager : IStitchDirManager
    {
        public Task<MergedStitchedResult> MergeStitchedResultAsync(Guid sessionID, string detectedJson)
        {
            return Task.FromResult(default(MergedStitchedResult));
        }

        public Task<bool> DeleteSessionAsync(Guid sessionID)
        {
            return Task.FromResult(false);
        }
    }
}
