/*
 * Serves a customer's final contracts, contract drafts and available contract types as presenter
 * collections, loading each from the business layer inside CustomTaskScheduler.Schedule. The
 * customer is either given at construction or fetched lazily from the running activity on the
 * first call. Loaded final contracts and drafts are cached and each item's events are hooked. As a
 * result, drafts created by copying or from drafts, deleted drafts and newly created final
 * contracts update the cached lists and are reported through the Added/Removed events on the UI
 * context. Reloading a list unhooks its old items first, and Dispose unhooks all cached items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using BusinessLayerContracts = Ixritec.BusinessLayer.Contracts;
using System.Linq;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractsPresenter :
        IDisposable
    {
        /// <summary>
        /// Null when built from a customer; it is then passed on as null to every presenter object
        /// created here.
        /// </summary>
        private readonly CustomerActivity _currentRunningActivity;
        /// <summary>
        /// Null only until SetCustomerFromActivityIfNeededAsync resolves it from the activity.
        /// </summary>
        private Customer _customer;
        /// <summary>
        /// Null until GetFinalContractAsync runs; after that, AddFinalContractAsync keeps it in
        /// sync.
        /// </summary>
        private List<FinalContract> _finalContracts;
        /// <summary>
        /// Null until GetContractDraftsAsync runs. AddContractDrafAsync inserts into it and
        /// RemoveAsync removes from it, so both need it loaded first.
        /// </summary>
        private List<ContractDraft> _contractDrafts;
        #region constructors

        internal ContractsPresenter(CustomerActivity currentRunningActivity)
        {
            _currentRunningActivity = currentRunningActivity;
        }


        internal ContractsPresenter(Customer customer)
        {
            _customer = customer;
        }

        #endregion constructors

        #region events

        /// <summary>
        /// These three events are raised through PostInUiContext, carrying the item and its list
        /// index. The cached lists change only when a handler is attached at that moment.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<FinalContract>> FinalContractAdded;
        public event EventHandler<CollectionItemAddEventArgs<ContractDraft>> ContractDraftAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<ContractDraft>> ContractDraftRemoved;

        #endregion events

        #region public

        public async Task<ContractDraft> CreateNewContractAsync(ContractType contractType)
        {
            if (contractType == null)
            {
                throw new InvalidOperationException("Contract type can not be null.");
            }

            await SetCustomerFromActivityIfNeededAsync();

            // The business-layer draft is created on the calling context before the scheduled
            // step. Only the presenter is built inside Schedule, with canCopy false.
            var contractDraft = _customer.BlCustomer.CreateContract(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            
            ContractDraft result = null;

            var presenterCreator = new System.Action(() =>
            {
                result = ContractDraft.Create(contractDraft, false, contractType, _customer, _currentRunningActivity);
            });

            await CustomTaskScheduler.Schedule(presenterCreator);

            // Only the new draft's events are hooked here; it is not inserted into _contractDrafts
            // or announced through ContractDraftAdded.
            this.HookContractDraftEvents(result);
            return result;
        }

        /// <summary>
        /// Skonvertuje final contrakzy to presenter objektu
        /// </summary>
        public async Task<CollectionPresenter<FinalContract>> GetFinalContractAsync()
        {
            await SetCustomerFromActivityIfNeededAsync();

            // Old items are unhooked before _finalContracts is replaced; otherwise those stale
            // objects would keep feeding their events into this presenter.
            this.UnhookFinalContractsEvents();
            await CustomTaskScheduler.Schedule(() =>
            {
                var blFinalContracts = _customer.BlCustomer.FinalContracts;
                blFinalContracts.LoadItems();
                // Each final contract in this list is created with canCopy true and shares the
                // presenter's customer and activity.
                _finalContracts = blFinalContracts.Select(x => FinalContract.Create(x, true, _customer, _currentRunningActivity)).ToList();
            });
            this.HookFinalContractsEvents();
            return new CollectionPresenter<FinalContract>(_finalContracts);
        }

        /// <summary>
        /// Skonvertuje contractDrafty to presenter objektu
        /// </summary>
        public async Task<CollectionPresenter<ContractDraft>> GetContractDraftsAsync()
        {
            await SetCustomerFromActivityIfNeededAsync();

            // Uses the same unhook, reload, hook sequence as for final contracts. Drafts get
            // canCopy false and a ContractType built from each business-layer draft's Type.
            this.UnhookContractDraftsEvents();
            await CustomTaskScheduler.Schedule(() =>
            {
                var blContractDrafts = this._customer.BlCustomer.GetContractDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                blContractDrafts.LoadItems();
                this._contractDrafts = blContractDrafts.Select(x => ContractDraft.Create(x, false, new ContractType(x.Type), this._customer, this._currentRunningActivity)).ToList();
            });
            this.HookContractDraftsEvents();
            return new CollectionPresenter<ContractDraft>(this._contractDrafts);
        }

        public async Task<CollectionPresenter<ContractType>> GetAvailableContractTypesAsync()
        {
            // The session user is read before the await; the resulting type list depends on both
            // this user and the customer.
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            await SetCustomerFromActivityIfNeededAsync();
            var contractTypes = new List<ContractType>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var blContractTypes = new BusinessLayerContracts.ContractTypeCollection(currentUser.BlUser, _customer.BlCustomer);
                blContractTypes.LoadItems();
                foreach (var blContractType in blContractTypes)
                {
                    contractTypes.Add(new ContractType(blContractType));
                }
            });
            // Contract types are neither cached nor hooked, so each call returns a fresh list.
            return new CollectionPresenter<ContractType>(contractTypes);
        }

        public void Dispose()
        {
            // Only detaches this presenter from cached items; the lists and the public events'
            // subscribers stay as they are.
            this.UnhookFinalContractsEvents();
            this.UnhookContractDraftsEvents();
        }

        #endregion public

        #region private

        #region helpers

        private async Task SetCustomerFromActivityIfNeededAsync()
        {
            // When built from a customer, this is non-null from the start, so the activity (null
            // in that case) is never touched.
            if (this._customer == null)
            {
                _customer = await this._currentRunningActivity.GetCustomerAsync();
            }
        }

        #endregion helpers

        #region eventhandlers

        #region hook/unhook

        private void HookFinalContractsEvents()
        {
            // The hook and unhook helpers do nothing when the list has not been loaded yet.
            if (this._finalContracts != null)
            {
                foreach (var finalContract in _finalContracts)
                {
                    this.HookFinalContractEvents(finalContract);
                }
            }
        }

        private void UnhookFinalContractsEvents()
        {
            if (this._finalContracts != null)
            {
                foreach (var finalContract in _finalContracts)
                {
                    this.UnhookFinalContractEvents(finalContract);
                }
            }
        }

        private void HookContractDraftsEvents()
        {
            if (this._contractDrafts != null)
            {
                foreach (var contractDraft in _contractDrafts)
                {
                    this.HookContractDraftEvents(contractDraft);
                }
            }
        }

        private void UnhookContractDraftsEvents()
        {
            if (this._contractDrafts != null)
            {
                foreach (var contractDraft in _contractDrafts)
                {
                    this.UnhookContractDraftEvents(contractDraft);
                }
            }
        }

        private void HookFinalContractEvents(FinalContract finalContract)
        {
            finalContract.ContractDraftCreated += this.HandleFinalContractOnContractDraftCreated;
        }

        private void UnhookFinalContractEvents(FinalContract finalContract)
        {
            finalContract.ContractDraftCreated -= this.HandleFinalContractOnContractDraftCreated;
        }

        /// <summary>
        /// Subscribing twice to one draft would make each of its events add or remove it twice, so
        /// each draft should be hooked only once.
        /// </summary>
        private void HookContractDraftEvents(ContractDraft contractDraft)
        {
            contractDraft.ContractDraftCreated += this.HandleContractDraftOnContractDraftCreated;
            contractDraft.ContractDraftDeleted += this.HandleContractDraftOnContractDraftDeleted;
            contractDraft.FinalContractCreated += this.HandleContractDraftOnFinalContractCreated;
        }

        private void UnhookContractDraftEvents(ContractDraft contractDraft)
        {
            contractDraft.ContractDraftCreated -= this.HandleContractDraftOnContractDraftCreated;
            contractDraft.ContractDraftDeleted -= this.HandleContractDraftOnContractDraftDeleted;
            contractDraft.FinalContractCreated -= this.HandleContractDraftOnFinalContractCreated;
        }

        #endregion hook/unhook

        /// <summary>
        /// These are async void handlers, so the adding work continues after the event call
        /// returns, and an exception thrown here is not passed back to the raiser.
        /// </summary>
        private async void HandleFinalContractOnContractDraftCreated(object sender, Data.ContractDraftCreatedEventArgs args)
        {
            // Drafts copied from a final contract are new objects, so their events are hooked when
            // they are added.
            await AddContractDrafAsync(args.ContractDraft, true);
        }

        private async void HandleContractDraftOnContractDraftCreated(object sender, Data.ContractDraftCreatedEventArgs args)
        {
            // Here the added draft is not hooked. Compare CreateNewContractAsync, which hooks the
            // draft it returns.
            await AddContractDrafAsync(args.ContractDraft, false);
        }

        private async void HandleContractDraftOnContractDraftDeleted(object sender, EventArgs args)
        {
            // The sender is the draft itself, since this handler is only attached to ContractDraft
            // instances.
            await RemoveAsync((ContractDraft)sender);
        }

        private async void HandleContractDraftOnFinalContractCreated(object sender, Data.FinalContractCreatedEventArgs args)
        {
            await AddFinalContractAsync(args.FinalContract);
        }

        #endregion eventhandlers

        /// <summary>
        /// Reloads the customer's drafts from the business layer, finds where the new draft sits by
        /// internal id, and inserts it at that position in the cached list. Example: reloaded ids
        /// 7, 12 and 15 with a new draft of id 12 give newIndex 1, so the draft is inserted at
        /// index 1 and ContractDraftAdded reports index 1. If the id is not found, or nobody
        /// handles ContractDraftAdded, the cached list is left unchanged.
        /// </summary>
        private async Task AddContractDrafAsync(ContractDraft contractDraft, bool hookEvents)
        {
            await this.SetCustomerFromActivityIfNeededAsync();
            
            int newIndex = -1;
            var asyncAdder = new System.Action(() =>
            {
                var contractDrafts = this._customer.BlCustomer.GetContractDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                contractDrafts.LoadItems();
                var blContractDrafts = contractDrafts.ToList();
                // Both sides use .Value, so the new draft and every reloaded draft must carry an
                // internal id.
                newIndex = blContractDrafts.FindIndex(x => x.ContractDraftInternalId.Value == contractDraft.BlContractDraft.ContractDraftInternalId.Value);
            });
            await CustomTaskScheduler.Schedule(asyncAdder);

            // The handler is copied into a local so the null check and the posted call use the
            // same delegate.
            var add = this.ContractDraftAdded;
            if (newIndex >= 0 && add != null)
            {
                if (hookEvents)
                {
                    this.HookContractDraftEvents(contractDraft);
                }
                this._contractDrafts.Insert(newIndex, contractDraft);
                ApplicationSessionContext.Instance.PostInUiContext(() => add(this, new CollectionItemAddEventArgs<ContractDraft>(contractDraft, newIndex)));
            }
        }

        private async Task AddFinalContractAsync(FinalContract finalContract)
        {
            // Works like AddContractDrafAsync but does not resolve the customer, so _customer must
            // already be set. The new final contract is always hooked.
            int newIndex = -1;
            var asyncAdder = new System.Action(() =>
            {
                var finalContracts = this._customer.BlCustomer.FinalContracts;
                finalContracts.LoadItems();
                var blFinalContracts = finalContracts.ToList();
                newIndex = blFinalContracts.FindIndex(x => x.FinalContractInternalId == finalContract.BlFinalContract.FinalContractInternalId);
            });
            await CustomTaskScheduler.Schedule(asyncAdder);

            var add = this.FinalContractAdded;
            if (newIndex >= 0 && add != null)
            {
                this.HookFinalContractEvents(finalContract);
                this._finalContracts.Insert(newIndex, finalContract);
                ApplicationSessionContext.Instance.PostInUiContext(() => add(this, new CollectionItemAddEventArgs<FinalContract>(finalContract, newIndex)));
            }
        }

        /// <summary>
        /// Unhooks the deleted draft first. Then, if it has an internal id, finds its position in
        /// the cached list and removes it. Example: cached ids 3, 8 and 9 with a deleted draft of
        /// id 8 give oldIndex 1, which is reported to the UI after removal. A draft without an
        /// internal id is unhooked but stays in the list.
        /// </summary>
        private async Task RemoveAsync(ContractDraft contractDraft)
        {
            UnhookContractDraftEvents(contractDraft);
            if (contractDraft.BlContractDraft.ContractDraftInternalId.HasValue)
            {
                int oldIndex = -1;
                var asyncRemover = new System.Action(() =>
                {
                    oldIndex = this._contractDrafts.FindIndex(x => x.BlContractDraft.ContractDraftInternalId.Value == contractDraft.BlContractDraft.ContractDraftInternalId.Value);
                });
                await CustomTaskScheduler.Schedule(asyncRemover);

                var remove = this.ContractDraftRemoved;
                if (oldIndex >= 0 && remove != null)
                {
                    // Removal goes by the instance through List.Remove, while oldIndex was found
                    // by internal id.
                    this._contractDrafts.Remove(contractDraft);
                    ApplicationSessionContext.Instance.PostInUiContext(() => remove(this, new CollectionItemRemoveEventArgs<ContractDraft>(contractDraft, oldIndex)));
                }
            }
        }

        #endregion private
    }
}
