/*
 * Checks that a start intent carries the extras an action needs. When one is missing, it throws an
 * exception with a localized message. The executor catches that exception and turns it into the
 * action's error broadcast.
 */
using System;
using System.Linq;
using Android.Content;
using Ixritec.SalesFolderService.Client.MonoAndroid.VisLocalization;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.IntentMandatoryParamsChecking
{
    public class IntentMandatoryParamsChecker : IIntentMandatoryParamsChecker
    {
        public void CheckStringParams(Intent intent, params string[] mandatoryParams)
        {
            // A string extra counts as missing when it is absent or empty. The query is deferred,
            // so it is evaluated once for Any and again for Join.
            var missingParams = from x in mandatoryParams
                                where !intent.HasExtra(x) || string.IsNullOrEmpty(intent.GetStringExtra(x))
                                select x;
            if (missingParams.Any())
            {
                throw new Exception(string.Format(Messages.MandatoryParametersMissing, string.Join(",", missingParams)));
            }
        }
        public void CheckIntParams(Intent intent, params string[] mandatoryParams)
        {
            foreach (string param in mandatoryParams)
            {
                // -1 is the default read for an absent extra, so an int extra that is explicitly
                // set to -1 is rejected too.
                if (intent.GetIntExtra(param, -1) == -1)
                {
                    throw new Exception(string.Format(Messages.InvalidMandatoryParameter, param));
                }
            }
        }
    }
}
