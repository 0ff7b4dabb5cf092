/*
 * Maps a PlatformType value to the platform string used for operation logs; Android phone and
 * tablet share one string, as do iPad and iPhone.
 */
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    internal class PlatformTypeToApplicationTypeConverter
    {
        private const string AndroidPlatform = "AndroidFE";
        private const string WinPlatform = "WindowsFE";
        private const string iOSPlatform = "iOS";
        private const string NetPlatform = "net";

        internal static string Convert(PlatformType platformType)
        {
            // Any PlatformType without a case below leaves this null, and null is returned.
            string result = null;
            switch (platformType)
            {
                case PlatformType.AndroidPhone:
                case PlatformType.AndroidTablet:
                    result = AndroidPlatform;
                    break;
                case PlatformType.Net:
                    result = NetPlatform;
                    break;
                case PlatformType.iPad:
                case PlatformType.iPhone:
                    result = iOSPlatform;
                    break;
                case PlatformType.Win:
                    result = WinPlatform;
                    break;
            }
            return result;
        }
    }
}
