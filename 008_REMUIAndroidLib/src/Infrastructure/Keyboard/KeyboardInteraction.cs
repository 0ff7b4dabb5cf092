/*
 * Exposes keyboard height changes from one activity through the shared IKeyboardInteraction
 * interface. It forwards every KeyboardListener event again with itself as the sender. Dispose
 * unsubscribes first and then disposes the listener, which removes the layout hook from the
 * activity.
 */
using Android.App;
using REMUI.Xamarin.Common.Infrastructure;
using System;

namespace REMUI.Android.Lib.Infrastructure.Keyboard;

public class KeyboardInteraction : IKeyboardInteraction, IDisposable
{
    private readonly KeyboardListener _keyboardListener;

    public KeyboardInteraction(Activity activity)
    {
        // The listener constructor throws InvalidOperationException when the activity's window or
        // decor view is not yet available, so this must be created after the activity has its
        // window.
        _keyboardListener = new KeyboardListener(activity);
        _keyboardListener.KeyboardHeightChanged += HandleOnKeyboardChanged;
    }

    void HandleOnKeyboardChanged(object sender, double e) => OnKeyboardHeightChanged(e);

    public event EventHandler<double> KeyboardHeightChanged;

    public void Dispose()
    {
        _keyboardListener.KeyboardHeightChanged -= HandleOnKeyboardChanged;
        _keyboardListener.Dispose();
    }

    protected virtual void OnKeyboardHeightChanged(double e)
    {
        var handler = KeyboardHeightChanged;
        handler?.Invoke(this, e);
    }
}
