/*
 * Reports screen size in density-independent units through IScreenInfo. Height subtracts the
 * navigation bar and status bar pixel heights, which are read once from LayoutHelper and then
 * cached. Width is read from the context's display metrics. Both safe area insets are fixed at 0.
 */
using Android.Content;
using REMUI.Android.Lib.Infrastructure.Helpers;
using REMUI.Common.Infrastructure;
using Xamarin.Essentials;

namespace REMUI.Android.Lib.Infrastructure;

public class ScreenInfo : IScreenInfo
{
    /// <summary>
    /// Null means the value has not been read yet. After the first Height access, each field holds
    /// the pixel height, which may be 0.
    /// </summary>
    private int? _statusBarheight;
    private int? _homeBarHeight;

    private readonly Context _context;

    public ScreenInfo(Context context)
    {
        _context = context;
    }

    public double Height => GetScreenHeight();

    public double Width
    {
        get
        {
            var displayMetrics = _context.Resources.DisplayMetrics;

            // For example, 1080 pixels at density 2.625 gives about 411 dp.
            return displayMetrics.WidthPixels / (displayMetrics.Density);
        }
    }

    public double SafeAreaTopInset => 0;

    public double SafeAreaBottomInset => 0;

    private double GetScreenHeight()
    {
        InitHomeBarHeightIfNeeded();
        InitStatusBarHeightIfNeeded();

        // For example, a display height of 2400 minus a 144 navigation bar and a 72 status bar
        // gives 2184 pixels, which is 728 at density 3. Both Init calls above must run first, or
        // .Value would throw.
        return (DeviceDisplay.MainDisplayInfo.Height - _homeBarHeight.Value - _statusBarheight.Value) / DeviceDisplay.MainDisplayInfo.Density;
    }

    private void InitStatusBarHeightIfNeeded()
    {
        if (_statusBarheight == null)
        {
            _statusBarheight = LayoutHelper.GetStatusBarHeight(_context);
        }
    }

    private void InitHomeBarHeightIfNeeded()
    {
        if (_homeBarHeight == null)
        {
            _homeBarHeight = LayoutHelper.GetHomeBarHeight(_context);
        }
    }
}
