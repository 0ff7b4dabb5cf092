/*
 * CallInit only forwards to the toolkit's XCT.Init; the class keeps no state.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }

    }
}
