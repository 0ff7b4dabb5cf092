/*
 * Identifies the running platform as Android to any code resolving IPlatform.
 */
using REMUI.Common.Infrastructure.Web;
using REMUI.Common.Infrastructure.Web.Data;

namespace REMUI.Android.Lib.Infrastructure
{
    internal class AndroidPlatform : IPlatform
    {
        public PlatformType Type => PlatformType.Android;
    }
}
