/*
 * Action strings of the broadcasts that the service sends after it handles a command.
 */
namespace AndroidRemuiService;

class BroadcastAction
{
    internal const string Started = "androidRemuiService.RemuiService.started";
    internal const string Stopped = "androidRemuiService.RemuiService.stopped";
}
