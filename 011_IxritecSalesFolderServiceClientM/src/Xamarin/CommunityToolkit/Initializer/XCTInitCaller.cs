/*
 * Provides one method that, when called, forwards to Xamarin.CommunityToolkit.Helpers.XCT.Init.
 */
namespace Xamarin.CommunityToolkit.Initializer {
    internal sealed class XCTInitCaller {
        public void CallInit() {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
