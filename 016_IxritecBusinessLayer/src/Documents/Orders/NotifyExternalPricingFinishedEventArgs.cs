/*
 * Carries the outcome of external pricing to event handlers: a success flag and an error message.
 */
using System;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class NotifyExternalPricingFinishedEventArgs : EventArgs
    {
        internal NotifyExternalPricingFinishedEventArgs(bool result, string errorMessage)
        {
            Result = result;
            ErrorMessage = errorMessage;
        }

        public bool Result { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
