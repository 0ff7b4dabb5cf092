/*
 * Exposes one method that initializes Xamarin Community Toolkit; Preserve keeps its members from
 * removal by the linker.
 */
using Android.Runtime;
using JetBrains.Annotations;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    [Preserve(AllMembers = true)]
    [UsedImplicitly]
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
