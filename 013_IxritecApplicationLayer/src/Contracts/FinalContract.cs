/*
 * Presents a business-layer final contract as read-only. Create, which is marked to run under the
 * scheduler, loads additional participants and attachments and wraps the type, language, customer,
 * user and form answer once; the remaining properties read through to the wrapped object.
 * CopyAsync turns the contract into a new draft, through the running activity when one was given
 * or through the session user otherwise. It then raises ContractDraftCreated, which
 * ContractsPresenter listens to so it can add the draft to its cached list. GetContractDocument
 * returns document details only when a file name is present.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Contracts.Data;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Users;
using BusinessLayerContracts = Ixritec.BusinessLayer.Contracts;
using Ixritec.ApplicationLayer.Activities;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class FinalContract
    {
        private readonly BusinessLayerContracts.FinalContract _finalContract;
        /// <summary>
        /// Set by the creator; ContractsPresenter passes true for the final contracts it loads.
        /// </summary>
        private readonly bool _canCopy;
        private readonly Customer _customer;
        /// <summary>
        /// Optional; when null, copies are made for the session's current user instead of through
        /// an activity.
        /// </summary>
        private readonly CustomerActivity _activity;

        #region constructors

        /// <summary>
        /// Private, so instances come only from Create, which also fills the wrapped properties.
        /// </summary>
        private FinalContract(BusinessLayerContracts.FinalContract finalContract, bool canCopy, Customer customer, CustomerActivity activity = null)
        {
            _finalContract = finalContract;
            _canCopy = canCopy;
            _customer = customer;
            _activity = activity;
        }

        #endregion constructors

        #region internal events

        internal event EventHandler<ContractDraftCreatedEventArgs> ContractDraftCreated;

        #endregion internal events
        #region properties

        /// <summary>
        /// These wrapper properties are set once in Create and are snapshots, unlike the
        /// read-through properties below.
        /// </summary>
        public ContractType Type { get; private set; }

        public ContractTypeLanguage Language { get; private set; }

        public Customer Customer { get; private set; }

        public User User { get; private set; }

        public ReadOnlyFormAnswer ReadOnlyFormAnswer { get; private set; }

        public CollectionPresenter<Customer> AdditionalParticipants { get; private set; }

        public CollectionPresenter<ContractAttachment> Attachments { get; private set; }

        public bool CanCopy
        {
            get { return _canCopy; }
        }

        /// <summary>
        /// Taken from the form answer's Posted value; null when there is no form answer.
        /// </summary>
        public DateTime? FinalizedDate { get; private set; }

        public string Id
        {
            get { return _finalContract.Id; }
        }

        public string Description
        {
            get { return _finalContract.Description; }
        }

        public DateTime? ValidFrom
        {
            get { return _finalContract.ValidFrom; }
        }

        public DateTime? ValidTill
        {
            get { return _finalContract.ValidTill; }
        }

        public string Note
        {
            get { return _finalContract.Note; }
        }

        public ContractStatus Status
        {
            // Converts the business-layer status by its underlying value.
            get { return (ContractStatus)_finalContract.Status; }
        }
        #endregion properties
        #region internal properties

        internal BusinessLayerContracts.FinalContract BlFinalContract
        {
            get { return _finalContract; }
        }

        #endregion internal properties

        #region public

        /// <summary>
        /// Asynchronne vykona copy finalneho contractu
        /// </summary>
        public async Task<ContractDraft> CopyAsync()
        {
            // Checked before scheduling, so a non-copyable contract fails without touching the
            // business layer.
            if (!CanCopy)
            {
                throw new InvalidOperationException("Final contract can not be copy");
            }

            ContractDraft result = null;

            var contractCopyer = new System.Action(() =>
            {
                BusinessLayerContracts.ContractDraft blContractDraft;
                if (this._activity != null)
                {
                    // A copy through an activity needs that activity to be InProgress; otherwise
                    // InvalidOperationException is thrown inside the scheduled action.
                    if (this._activity.Status != ActivityStatus.InProgress)
                    {
                        throw new InvalidOperationException("Activity is not currently running");
                    }
                    blContractDraft = this._finalContract.Copy(this._activity.CustomerActivityBl);
                }
                else
                {
                    var user = ApplicationSessionContext.Instance.CurrentUser;
                    blContractDraft = this._finalContract.Copy(user.BlUser);
                }
                // Drafts produced by copying are created with canCopy true, with the type taken
                // from the new business-layer draft.
                result = ContractDraft.Create(blContractDraft, true, new ContractType(blContractDraft.Type), this._customer, this._activity);

                // Raised inside the scheduled action, before the awaited task completes, so
                // subscribers learn of the draft before CopyAsync returns it.
                this.RaiseContractDraftCreatedEvent(result);
            });

            await CustomTaskScheduler.Schedule(contractCopyer);

            return result;
        }

        public ContractDocument GetContractDocument()
        {
            ContractDocument result = null;
            // An empty or whitespace file name means there is no document, so null is returned;
            // otherwise the display name and file name are paired.
            if (!string.IsNullOrWhiteSpace(_finalContract.ContractDocumentFileName))
            {
                result = new ContractDocument(_finalContract.ContractDocumentName,
                    _finalContract.ContractDocumentFileName);
            }
            return result;
        }

        #endregion public
        #region internal

        /// <summary>
        /// Skonvertuje BL typy do Presenter typov
        /// </summary>
        [SchedulerInvocationRequired]
        internal static FinalContract Create(BusinessLayerContracts.FinalContract finalContract, bool canCopy, Customer customer, CustomerActivity activity = null)
        {
            var blAdditionalParticipants = finalContract.AdditionalParticipants;
            // Collections are loaded explicitly before projection. Participants are then sorted by
            // name, while attachments keep the business-layer order.
            blAdditionalParticipants.LoadItems();
            var presenterAdditionalParticipants = new CollectionPresenter<Customer>(blAdditionalParticipants.Select(x => new Customer(x)).OrderBy(x => x.Name).ToList());

            var blAttachments = finalContract.Attachments;
            blAttachments.LoadItems();
            var presenterAttachments = new CollectionPresenter<ContractAttachment>(blAttachments.Select(x => new ContractAttachment(x)).ToList());

            var result = new FinalContract(finalContract, canCopy, customer, activity)
            {
                Type = new ContractType(finalContract.Type),
                Language = new ContractTypeLanguage(finalContract.Language),
                Customer = new Customer(finalContract.Customer),
                User = new User(finalContract.User),
                ReadOnlyFormAnswer = finalContract.FormAnswer != null ? new ReadOnlyFormAnswer(finalContract.FormAnswer, new FormDefinition(finalContract.FormAnswer.FormDefinition)) : null,
                AdditionalParticipants = presenterAdditionalParticipants,
                Attachments = presenterAttachments,
                FinalizedDate = finalContract.FormAnswer?.Posted
            };
            return result;
        }

        #endregion internal
        #region helpers

        private void RaiseContractDraftCreatedEvent(ContractDraft contractDraft)
        {
            // Nothing happens when no handler is attached, as for contracts not hooked by a
            // ContractsPresenter.
            if (ContractDraftCreated != null)
            {
                ContractDraftCreated(this, new ContractDraftCreatedEventArgs(contractDraft));
            }
        }

        #endregion helpers
    }
}
