/*
 * Composite format string for the recognition service address, taking a base and a suffix.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    class DirConstants
    {
        internal const string DirServiceUrlPattern = "{0}/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc{1}";
    }
}
