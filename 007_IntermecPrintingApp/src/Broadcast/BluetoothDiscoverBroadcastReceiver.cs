/*
 * A broadcast receiver that runs the supplied callback whenever the Bluetooth adapter's state
 * changes. Intents with any other action are ignored.
 */
using Android.Bluetooth;
using Android.Content;

namespace IntermecPrintingApp.Broadcast;

public class BluetoothDiscoverBroadcastReceiver:BroadcastReceiver
{
    private readonly Action _statusChangedAction;
    
    public BluetoothDiscoverBroadcastReceiver(Action statusChangedAction)
    {
        _statusChangedAction = statusChangedAction;
    }

    public override void OnReceive(Context context, Intent intent)
    {
        if (intent.Action==BluetoothAdapter.ActionStateChanged)
        {
            _statusChangedAction();
        }
    }
}
