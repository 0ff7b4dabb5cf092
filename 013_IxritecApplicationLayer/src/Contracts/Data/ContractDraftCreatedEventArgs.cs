/*
 * Carries the draft created by copying a final contract, or reported by a draft, for
 * ContractsPresenter to add.
 */
using System;

namespace Ixritec.ApplicationLayer.Contracts.Data
{
    internal class ContractDraftCreatedEventArgs : EventArgs
    {
        public ContractDraftCreatedEventArgs(ContractDraft contractDraft)
        {
            this.ContractDraft = contractDraft;
        }

        internal ContractDraft ContractDraft { get; private set; }
    }
}
