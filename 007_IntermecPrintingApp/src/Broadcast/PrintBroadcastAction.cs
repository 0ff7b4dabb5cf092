/*
 * Reports the outcome of a print action as an explicit broadcast. The intent's action is the
 * requested action string, and its extras carry the result state and an optional message.
 */
using Android.Content;
using Android.Util;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Broadcast;

public class PrintBroadcastAction
{
    private readonly ExplicitBroadcastSender _explicitBroadcastSender;

    public PrintBroadcastAction(Context context)
    {
        _explicitBroadcastSender = new(context);
    }

    public void Send(string action, ActionStates state, string message = null)
    {
        var intent = new Intent();
        intent.SetAction(action);
        // The state is sent as its enum name, for example "state_error_printer", not as its
        // numeric value.
        intent.PutExtra(PrintConstant.STATE_EXTRAS_KEY, state.ToString());
        intent.PutExtra(PrintConstant.STATE_EXTRAS_MESSAGE, message);
        _explicitBroadcastSender.Send(intent);
        Log.Debug(nameof(PrintBroadcastAction),
            $"Sending broadcast for action '{action}' with state = {state.ToString()} and message = {message}");
    }
}
