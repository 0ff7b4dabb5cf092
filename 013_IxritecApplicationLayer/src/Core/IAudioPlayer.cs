/*
 * Plays an audio file count times, once by default, or stops playback.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core
{
    public interface IAudioPlayer
    {
        Task Play(string audioFileName, int count = 1);
        void Stop();
    }
}
