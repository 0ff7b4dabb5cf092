/*
 * Declares checks that an Intent carries the named string extras and int extras, each given as a
 * variable-length list of names.
 */
using Android.Content;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.IntentMandatoryParamsChecking
{
    public interface IIntentMandatoryParamsChecker
    {
        void CheckStringParams(Intent intent, params string[] mandatoryParams);
        void CheckIntParams(Intent intent, params string[] mandatoryParams);
    }
}
