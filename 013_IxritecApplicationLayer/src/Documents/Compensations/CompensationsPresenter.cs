/*
 * Presents a customer activity's final compensations and compensation drafts as collections,
 * creates new drafts, and lists compensation types and their sales-team data. Business-layer work
 * runs inside CustomTaskScheduler.Schedule, and list changes are raised as events posted to the UI
 * context. Each draft handed out gets three async callbacks pointing back at this presenter:
 * created, final compensation created and deleted. On each callback the presenter reloads the
 * business-layer collection to find the item's position, updates its cached list and raises the
 * matching event with that index. Reloading drafts and Dispose clear the callbacks of the
 * previously held drafts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations;
using CompensationDraft = Ixritec.ApplicationLayer.Documents.Compensations.CompensationDraft;
using SalesTeamCollectionFilterBuilder = Ixritec.BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationsPresenter : IDisposable
    {
        #region Fields

        private readonly CustomerActivity _activity;
        /// <summary>
        /// Null until GetFinalCompensationsAsync runs; later insertions skip the list while it is
        /// null but still raise the event.
        /// </summary>
        private List<FinalCompensation> _finalCompensations;
        /// <summary>
        /// Null until GetCompensationDraftsAsync runs; insertions and removals skip it while null.
        /// </summary>
        private List<CompensationDraft> _compensationDrafts;
        /// <summary>
        /// Filter from the last GetFinalCompensationsAsync call, reused by
        /// AddFinalCompensationAsync so the reported index follows the same filtered order; while
        /// null, the unfiltered collection is loaded instead.
        /// </summary>
        private FinalCompensationCollectionFilterBuilder _compensationCollectionFilter;

        #endregion

        #region Constructor

        internal CompensationsPresenter(CustomerActivity activity)
        {
            _activity = activity;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event carries the item and its index in the list last returned by the matching Get
        /// method.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<FinalCompensation>> FinalCompensationAdded;
        public event EventHandler<CollectionItemAddEventArgs<CompensationDraft>> CompensationDraftAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<CompensationDraft>> CompensationDraftRemoved;

        #endregion

        #region Methods

        /// <summary>
        /// A new filter replaces the stored one on every call; a search text that is null, empty or
        /// only spaces adds no fulltext filter.
        /// </summary>
        public async Task<CollectionPresenter<FinalCompensation>> GetFinalCompensationsAsync(string searchText = null, bool onlyMyFinalCompensations = false)
        {
            _compensationCollectionFilter = new FinalCompensationCollectionFilterBuilder();
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                _compensationCollectionFilter.FilterFinalCompensationsUsingFulltext(searchText);
            }

            if (onlyMyFinalCompensations)
            {
                _compensationCollectionFilter.FilterFinalCompensationsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var compensationCollection = _activity.CustomerActivityBl.Customer.FinalCompensations;
                compensationCollection.LoadItems(_compensationCollectionFilter);
                _finalCompensations = compensationCollection.Select(x => new FinalCompensation(x)).ToList();
            });

            return new CollectionPresenter<FinalCompensation>(_finalCompensations);
        }

        public async Task<CollectionPresenter<CompensationDraft>> GetCompensationDraftsAsync()
        {
            UnhookEvents(_compensationDrafts); // necessary for second task of this type (e. g. refresh)
            await CustomTaskScheduler.Schedule(() =>
            {
                var compensationCollection = _activity.CustomerActivityBl.Customer.GetCompensationDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                compensationCollection.LoadItems();
                // The freshly built list replaces the cached one, so later insertions and removals
                // apply to it.
                _compensationDrafts = compensationCollection.Select(x => new CompensationDraft(x, _activity, false)).ToList();
            });
            HookEvents(_compensationDrafts);

            return new CollectionPresenter<CompensationDraft>(_compensationDrafts);
        }

        /// <summary>
        /// Throws InvalidOperationException when compensating is blocked for the customer in the
        /// chosen sales team. The new draft is hooked but not put into the cached list here; that
        /// happens only when its created callback runs AddComensationDraftAsync.
        /// </summary>
        public async Task<CompensationDraft> CreateNewCompensationDraftAsync(CompensationTypeSTData compensationTypeSTData)
        {
            if (await compensationTypeSTData.GetIsCompensatingBlockedAsync())
            {
                throw new InvalidOperationException("Create documents for customers with document block is not allowed");
            }

            CompensationDraft result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = _activity.CustomerActivityBl.Customer.AddCompensation(compensationTypeSTData.SalesTeam.BlSalesTeam,
                    compensationTypeSTData.Type.BlCodelistItem, _activity.CustomerActivityBl);
                result = new CompensationDraft(bl, _activity, true);
            });
            HookEvents(result);

            return result;
        }

        /// <summary>
        /// The codelist collection is fetched on the scheduler and converted after the await.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableCompensationTypesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codelistItems = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItems = _activity.CustomerActivityBl.Customer.GetAvailableCompensationTypes(
                    ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            return await codelistItems.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Loads the type's sales teams filtered to those of the current user and the activity's
        /// customer, and returns one entry per team, all sharing the given type.
        /// </summary>
        public async Task<CollectionPresenter<CompensationTypeSTData>> GetAvailableCompensationTypesSTDataAsync(CodelistItem compensationType)
        {
            var types = new List<CompensationTypeSTData>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var typeOfSalesTeamCollection = compensationType.BlCodelistItem.SalesTeams;
                var salesTeamCollectionFilterBuilder = new SalesTeamCollectionFilterBuilder();
                salesTeamCollectionFilterBuilder.FilterSalesTeamForUserAndCustomer(
                    ApplicationSessionContext.Instance.CurrentUser.BlUser,
                    _activity.CustomerActivityBl.Customer);
                typeOfSalesTeamCollection.LoadItems(salesTeamCollectionFilterBuilder);
                foreach (var salesTeam in typeOfSalesTeamCollection)
                {
                    types.Add(new CompensationTypeSTData(compensationType, new SalesTeam(salesTeam)));
                }
            });

            return new CollectionPresenter<CompensationTypeSTData>(types);
        }

        /// <summary>
        /// Clears the callbacks only of drafts in the cached list; a draft from
        /// CreateNewCompensationDraftAsync that has not been inserted yet keeps its callbacks.
        /// </summary>
        public void Dispose()
        {
            UnhookEvents(_compensationDrafts);
        }

        /// <summary>
        /// The draft's position is taken from a fresh load of the current user's drafts, matched by
        /// CompensationDraftInternalId; for example, a draft that loads first gets index 0 and is
        /// inserted and reported at 0.
        /// </summary>
        private async Task AddComensationDraftAsync(CompensationDraft compensationDraft)
        {
            var newIndex = -1;
            await CustomTaskScheduler.Schedule(() =>
            {
                var compensationCollection = _activity.CustomerActivityBl.Customer.GetCompensationDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                compensationCollection.LoadItems();
                var compensationDrafts = compensationCollection.ToList();
                newIndex = compensationDrafts.FindIndex(x => x.CompensationDraftInternalId == compensationDraft.BlCompensationDraft.CompensationDraftInternalId);
            });

            UnhookEvents(compensationDraft);
            HookEvents(compensationDraft);

            // When the draft is not found, the index stays -1 and nothing is inserted or raised.
            if (newIndex >= 0)
            {
                _compensationDrafts?.Insert(newIndex, compensationDraft);
                // The handler is copied to a local first so that the posted lambda calls the
                // subscribers present at this point.
                var eventHandler = CompensationDraftAdded;
                if (eventHandler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() =>
                        eventHandler(this, new CollectionItemAddEventArgs<CompensationDraft>(compensationDraft, newIndex)));
                }
            }
        }

        /// <summary>
        /// Clears the draft's callbacks first, so the draft no longer reports to this presenter
        /// once its final compensation is being added.
        /// </summary>
        private async Task AddFinalCompensationAsync(FinalCompensation finalCompensation, CompensationDraft compensationDraft)
        {
            var newIndex = -1;
            UnhookEvents(compensationDraft);
            await CustomTaskScheduler.Schedule(() =>
            {
                var compensationCollection = _activity.CustomerActivityBl.Customer.FinalCompensations;
                if (_compensationCollectionFilter != null)
                {
                    compensationCollection.LoadItems(_compensationCollectionFilter);
                }
                else
                {
                    compensationCollection.LoadItems();
                }

                var compensationDrafts = compensationCollection.ToList();
                // A final compensation outside the stored filter is not found, so it is neither
                // inserted nor reported.
                newIndex = compensationDrafts.FindIndex(x => x.CompensationInternalId == finalCompensation.BlFinalCompensation.CompensationInternalId);
            });

            if (newIndex >= 0)
            {
                _finalCompensations?.Insert(newIndex, finalCompensation);
                var eventHandler = FinalCompensationAdded;
                if (eventHandler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() =>
                        eventHandler(this, new CollectionItemAddEventArgs<FinalCompensation>(finalCompensation, newIndex)));
                }
            }
        }

        /// <summary>
        /// The draft is located in the cached list by internal id rather than by reference, so
        /// another instance of the same draft still matches.
        /// </summary>
        private async Task RemoveCompensationDraftAsync(CompensationDraft compensationDraft, bool unhookEvents)
        {
            int oldIndex = -1;
            if (_compensationDrafts != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    oldIndex = _compensationDrafts.FindIndex(x => x.BlCompensationDraft.CompensationDraftInternalId == compensationDraft.BlCompensationDraft.CompensationDraftInternalId);
                });

                if (oldIndex >= 0)
                {
                    // The entry at oldIndex is removed, whichever instance of the draft the list
                    // holds, so the list matches the index the event reports.
                    _compensationDrafts.RemoveAt(oldIndex);
                    var eventHandler = CompensationDraftRemoved;
                    if (eventHandler != null)
                    {
                        ApplicationSessionContext.Instance.PostInUiContext(() =>
                            eventHandler(this, new CollectionItemRemoveEventArgs<CompensationDraft>(compensationDraft, oldIndex)));
                    }
                }
            }

            // The callbacks are cleared whenever the caller asks, even if the list is null or the
            // draft was not found.
            if (unhookEvents)
            {
                UnhookEvents(compensationDraft);
            }
        }

        /// <summary>
        /// A null collection is skipped, so the list fields can be passed before they are loaded.
        /// </summary>
        private void HookEvents<T>(IEnumerable<T> collection) where T : CompensationDraft
        {
            if (collection != null)
            {
                foreach (var compensationDraft in collection)
                {
                    HookEvents(compensationDraft);
                }
            }
        }

        private void UnhookEvents<T>(IEnumerable<T> collection) where T : CompensationDraft
        {
            if (collection != null)
            {
                foreach (var compensationDraft in collection)
                {
                    UnhookEvents(compensationDraft);
                }
            }
        }

        /// <summary>
        /// Assignment replaces any earlier callbacks, so a draft reports only to the presenter that
        /// hooked it last.
        /// </summary>
        private void HookEvents(CompensationDraft compensationDraft)
        {
            compensationDraft.CompensationDraftCreatedAsyncAction = HandleCompensationDraftOnCompensationDraftCreatedAsync;
            compensationDraft.FinalCompensationCreatedAsyncAction = HandleCompensationDraftOnFinalCompensationCreatedAsync;
            compensationDraft.CompensationDraftDeletedAsyncAction = HandleCompensationDraftOnCompensationDraftDeletedAsync;
        }

        private void UnhookEvents(CompensationDraft compensationDraft)
        {
            if (compensationDraft != null)
            {
                compensationDraft.CompensationDraftCreatedAsyncAction = null;
                compensationDraft.FinalCompensationCreatedAsyncAction = null;
                compensationDraft.CompensationDraftDeletedAsyncAction = null;
            }
        }

        /// <summary>
        /// These handlers only forward to the private methods, with signatures matching the draft's
        /// three callback properties.
        /// </summary>
        private async Task HandleCompensationDraftOnFinalCompensationCreatedAsync(FinalCompensation finalCompensation, CompensationDraft compensationDraft)
        {
            await AddFinalCompensationAsync(finalCompensation, compensationDraft);
        }

        private async Task HandleCompensationDraftOnCompensationDraftCreatedAsync(CompensationDraft compensationDraft)
        {
            await AddComensationDraftAsync(compensationDraft);
        }

        private async Task HandleCompensationDraftOnCompensationDraftDeletedAsync(CompensationDraft compensationDraft, bool unhookEvents)
        {
            await RemoveCompensationDraftAsync(compensationDraft, unhookEvents);
        }

        #endregion
    }
}
