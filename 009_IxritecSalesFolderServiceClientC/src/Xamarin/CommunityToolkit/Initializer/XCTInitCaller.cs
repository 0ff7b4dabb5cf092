/*
 * Wraps a single call to the Xamarin Community Toolkit initializer. Nothing in this class runs
 * unless CallInit is invoked.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    //https://github.com/communitytoolkit/Xamarin.CommunityToolkit/blob/master/TROUBLESHOOTING.md#my-package-is-missing-ios-or-android-initialization-using-my-own-packagepackage

    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
