// Stand-in for the UI's message dialog: the application layer has no UI to ask, so every question is answered with its first button (e.g. "Wait" of "Wait"/"Cancel", so a slow order validation runs to its end and its warnings are kept).
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Dialogs
{
    internal static class Dialog
    {
        /// <summary>
        /// Returns the index of the chosen button: always the first one.
        /// </summary>
        internal static Task<int> ShowAsync(string title, string message, string[] buttons)
        {
            return Task.FromResult(0);
        }
    }
}
