/*
 * Intent action strings that the service's intent filter accepts for start, stop and initialize
 * commands.
 */
namespace AndroidRemuiService;

internal class ActionTypeName
{
    internal const string Start = "ixritec.remui.start";
    internal const string Stop = "ixritec.remui.stop";
    internal const string Initialize = "ixritec.remui.initialize";
}
