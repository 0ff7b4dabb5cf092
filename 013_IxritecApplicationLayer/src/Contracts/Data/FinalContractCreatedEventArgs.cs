/*
 * Carries the final contract that a contract draft reports as created; ContractsPresenter inserts
 * it into its cached list.
 */
using System;

namespace Ixritec.ApplicationLayer.Contracts.Data
{
    internal class FinalContractCreatedEventArgs : EventArgs
    {
        public FinalContractCreatedEventArgs(FinalContract finalContract)
        {
            this.FinalContract = finalContract;
        }

        internal FinalContract FinalContract { get; set; }
    }
}
