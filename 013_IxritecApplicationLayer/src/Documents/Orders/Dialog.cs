// Stand-in for the host's message dialog: the application layer has no UI to ask, so every question is answered with its last button (no further waiting).
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    internal static class Dialog
    {
        /// <summary>
        /// Returns the index of the chosen button: always the last one, e.g. "Cancel" of "Wait"/"Cancel".
        /// </summary>
        internal static Task<int> ShowAsync(string title, string message, string[] buttons)
        {
            return Task.FromResult(buttons.Length - 1);
        }
    }
}
