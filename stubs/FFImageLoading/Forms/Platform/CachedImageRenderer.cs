// Stand-in for FFImageLoading's Xamarin.Forms Android renderer: the host has no screen, so Init only keeps its setting.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static bool? FastRendererEnabled { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRendererEnabled = enableFastRenderer;
        }
    }
}
