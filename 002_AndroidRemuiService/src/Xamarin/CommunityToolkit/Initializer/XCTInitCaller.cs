using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer;

// Позволяет вызвать Init() сборки CommunityToolkit даже в случае strip компоновщиком (linker)
// путем вызова метода класса из другой сборки, который проходит strip
internal sealed class XCTInitCaller
{
    public void CallInit()
        => XCT.Init();
}
