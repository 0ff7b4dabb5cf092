/*
 * Wrapper with no state whose CallInit runs the Xamarin Community Toolkit initialization,
 * XCT.Init.
 */
using Android.Content;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public XCTInitCaller() { }

        public void CallInit()
        {
            XCT.Init();
        }
    }
}
