using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Dir
{
    /// <summary>
    /// Merges stitched-photo detection results into a session and removes sessions.
    /// </summary>
    public interface IStitchDirManager
    {
        /// <summary>
        /// Merges the stitched result for the given session.
        /// </summary>
        /// <param name="sessionId">The session Id of the session in which the scenes are taken.</param>
        /// <param name="detectedJson">The json string of the stitched result that needs to be merged.</param>
        /// <returns>MergedStitchedResult for the current session in process (and its child scenes associated with it). </returns>
        Task<MergedStitchedResult> MergeStitchedResultAsync(Guid sessionId, string detectedJson);

        /// <summary>
        /// Deletes the session with the given id.
        /// </summary>
        /// <param name="sessionId">The session Id of the session in which the scenes are taken.</param>
        Task<bool> DeleteSessionAsync(Guid sessionId);
    }
}
