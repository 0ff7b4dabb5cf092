// Stand-in for Xamarin.CommunityToolkit's XCT: the init call that keeps the toolkit assembly linked in.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
