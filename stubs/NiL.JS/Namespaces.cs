// Stand-in for NiL.JS's NiL.JS.Extensions and NiL.JS.BaseLibrary namespaces, which callers name in using lines only.
namespace NiL.JS.Extensions
{
    public static class JSValueExtensions
    {
    }
}

namespace NiL.JS.BaseLibrary
{
    public sealed class JSON
    {
    }
}
