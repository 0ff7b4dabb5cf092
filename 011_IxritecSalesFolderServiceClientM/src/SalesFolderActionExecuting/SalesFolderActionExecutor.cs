/*
 * Runs one request from start to finish. It checks the intent's mandatory string and int extras
 * for the given action and then executes the action. If anything throws, it asks the same action
 * to describe the failure instead. Whatever EndBroadcastInfo comes back is sent as a broadcast.
 * Null sends nothing, which is how Download defers its report until the file finishes.
 */
using System;
using Android.Content;
using Ixritec.SalesFolderService.Client.MonoAndroid.IntentMandatoryParamsChecking;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading;
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting
{
    public class SalesFolderActionExecutor : ISalesFolderActionExecutor
    {
        private readonly IIntentMandatoryParamsChecker intentMandatoryParamsChecker;
        private readonly AndroidLogger _logger;
        private readonly ExplicitBroadcastSender _explicitBroadcastSender;
        /// <summary>
        /// The broadcast sender is built once from the given context and reused for every request.
        /// </summary>
        public SalesFolderActionExecutor(AndroidLogger logger, Context context, IIntentMandatoryParamsChecker intentMandatoryParamsChecker)
        {
            _logger = logger;
            this.intentMandatoryParamsChecker = intentMandatoryParamsChecker;
            _explicitBroadcastSender = new ExplicitBroadcastSender(context);
        }
        public void Execute(ISalesFolderAction action, Intent intent)
        {
            EndBroadcastInfo? endBroadcastInfo;
            try
            {
                _logger.LogNotice("Action Execute start");
                // String checks run before int checks, and both run before Execute, so an action
                // never executes with a missing required extra.
                this.intentMandatoryParamsChecker.CheckStringParams(intent, action.GetStringMandatoryParamsNames());
                this.intentMandatoryParamsChecker.CheckIntParams(intent, action.GetIntMandatoryParamsNames());
                endBroadcastInfo = action.Execute(intent);
            }
            catch (Exception exception)
            {
                _logger.LogNotice("sales folder executor exception -> " + exception?.ToString());
                // The exception may come from either check or from Execute. HandleError's result
                // is what gets sent.
                endBroadcastInfo = action.HandleError(exception, intent);
            }
            SendEndBroadcast(endBroadcastInfo);
        }
        private void SendEndBroadcast(EndBroadcastInfo? endBroadcastInfo)
        {
            // A null result means nothing is broadcast for this request now.
            if (endBroadcastInfo != null)
            {
                _logger.LogNotice($"SendEndBroadcast -> action: {endBroadcastInfo.Action}, return code: {endBroadcastInfo.ReturnCode}{(AreThereReturnDetails(endBroadcastInfo.ReturnCodeDetails) ? $", return code details: {endBroadcastInfo.ReturnCodeDetails}" : string.Empty)}");
                var intent = new Intent(endBroadcastInfo.Action);
                intent.PutExtra(BroadcastExtraDataName.ReturnCode, endBroadcastInfo.ReturnCode);
                intent.PutExtra(BroadcastExtraDataName.IntentId, endBroadcastInfo.IntentId);
                // Details are added only when non-empty, so a receiver sees the extra absent
                // rather than empty.
                if (AreThereReturnDetails(endBroadcastInfo.ReturnCodeDetails))
                {
                    intent.PutExtra(BroadcastExtraDataName.ReturnCodeDetails, endBroadcastInfo.ReturnCodeDetails);
                }
                _explicitBroadcastSender.Send(intent);
            }
        }
        private static Boolean AreThereReturnDetails(string? returnDetails)
        {
            return !string.IsNullOrEmpty(returnDetails);
        }
    }
}
