using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Lists, creates and tracks a user's personal distribution lists and forwards their save and
    /// remove events to the UI. Listing loads the business collection filtered to the Personal
    /// type, wraps each item with a RemoveAction, filters the wrappers by full text, sorts them by
    /// name, and subscribes to their Saved and Removed events. The list from the latest query is
    /// kept in _distributionLists, which is the list the remove handler updates and the index it
    /// reports. Lists made by CreateNewPersonalDistributionList are wired to the same handlers but
    /// are not added to that list. Dispose detaches the handlers from the tracked lists.
    /// </summary>
    public class PersonalDistributionListPresenter : IDisposable
    {
        private  DistributionListCollection _distributionListsCollection;
        private List<PersonalDistributionList> _distributionLists;
        
        private readonly Func<DistributionListCollection> _getDistributionListsFunc;

        internal PersonalDistributionListPresenter(Func<DistributionListCollection> getDistributionListsFunc)
        {
            this._getDistributionListsFunc = getDistributionListsFunc;
        }

        /// <summary>
        /// Fetched from the constructor delegate on first access and then reused by listing,
        /// creation and every RemoveAction.
        /// </summary>
        private DistributionListCollection DistributionListsCollection
        {
            get
            {
                if (_distributionListsCollection == null)
                {
                    this._distributionListsCollection = this._getDistributionListsFunc();
                }

                return _distributionListsCollection;
            }
        }

        public event EventHandler<PersonalDistributionList> PersonalDistributionListSaved;
        public event EventHandler<CollectionItemRemoveEventArgs<PersonalDistributionList>> PersonalDistributionListRemoved;

        public async Task<CollectionPresenter<PersonalDistributionList>> GetPersonalDistributionCollectionAsync(string fulltext = null)
        {
            var distributionLists = new List<PersonalDistributionList>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var distributionListsCollectionFilterBuilder = new DistributionListCollectionFilterBuilder();
                distributionListsCollectionFilterBuilder.FilterDistributionListsWithType(BusinessLayer.DistributionLists.DistributionListType.Personal);
                
                // The collection is loaded with the Personal filter, so the cast below assumes
                // every item is a business PersonalDistributionList.
                this.DistributionListsCollection.LoadItems(distributionListsCollectionFilterBuilder);

                foreach (var distributionList in this.DistributionListsCollection)
                {
                    var personalDistributionList = (BusinessLayer.DistributionLists.PersonalDistributionList)distributionList;
                    var personalList = new PersonalDistributionList(personalDistributionList)
                    {
                        RemoveAction = () =>
                        {
                            // The shared collection is reloaded without a filter, and the list is
                            // then looked up by its id before removal, so the item removed comes
                            // from the current load and not from the earlier filtered one.
                            this.DistributionListsCollection.LoadItems();
                            this.DistributionListsCollection.RemoveDistributionList(
                                (BusinessLayer.DistributionLists.PersonalDistributionList)this.DistributionListsCollection.GetDistributionList(distributionList.DistributionListInternalId.Value));   
                        }
                    };

                    distributionLists.Add(personalList);
                }
            });

            // Filtering and sorting happen after the scheduled work, on the calling context. The
            // items are ordered by Name before the full-text filter is applied; a null fulltext is
            // passed to the filter unchanged.
            var distributionListFilter = new RegexFilter<PersonalDistributionList>();

            // Handlers on the previous result are detached before it is replaced, so wrappers from
            // an earlier query stop raising events through this presenter.
            UnhookEvents(_distributionLists);
            this._distributionLists = distributionListFilter.FilterCollection(fulltext, distributionLists.OrderBy(x => x.Name));

            foreach (var distributionList in this._distributionLists)
            {
                distributionList.PersonalDistributionListSaved += HandleOnPersonalDistributionListSaved;
                distributionList.PersonalDistributionListRemoved += this.HandleOnPersonalDistributionListRemoved;
            }

            return new CollectionPresenter<PersonalDistributionList>(_distributionLists);
        }
        
        public async Task<PersonalDistributionList> CreateNewPersonalDistributionList()
        {   
            PersonalDistributionList result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The new business list is added to the shared collection at once, and it is saved
                // only when the caller calls SaveAsync on the wrapper.
                var distributionList = this.DistributionListsCollection.AddDistributionList();
                result = new PersonalDistributionList(distributionList)
                {
                    RemoveAction = () =>
                    {
                        this.DistributionListsCollection.LoadItems();
                        this.DistributionListsCollection.RemoveDistributionList(
                               (BusinessLayer.DistributionLists.PersonalDistributionList)this.DistributionListsCollection.GetDistributionList(distributionList.DistributionListInternalId.Value));
                    }
                };
            });

            result.PersonalDistributionListSaved += this.HandleOnPersonalDistributionListSaved;
            result.PersonalDistributionListRemoved += this.HandleOnPersonalDistributionListRemoved;

            // Because the new list is not in _distributionLists, Dispose on this presenter does
            // not reach it. Its own Dispose runs this action to detach the presenter's handlers.
            result.DisposeAction = () =>
            {
                if (result != null)
                {
                    result.PersonalDistributionListSaved -= this.HandleOnPersonalDistributionListSaved;
                    result.PersonalDistributionListRemoved -= this.HandleOnPersonalDistributionListRemoved;
                }
            };

            return result; 
        }

        public void Dispose()
        {
            // Detaches only the lists from the most recent GetPersonalDistributionCollectionAsync
            // call.
            this.UnhookEvents(this._distributionLists);
        }
        
        private void UnhookEvents(IEnumerable<PersonalDistributionList> distributionLists)
        {
            if (distributionLists != null)
            {
                foreach (var distributionList in distributionLists)
                {
                    distributionList.UnhookEvents();
                    distributionList.PersonalDistributionListSaved -= this.HandleOnPersonalDistributionListSaved;
                    distributionList.PersonalDistributionListRemoved -= this.HandleOnPersonalDistributionListRemoved;
                }
            }
        }

        private void HandleOnPersonalDistributionListRemoved(object sender, EventArgs e)
        {
            var distributionList = (PersonalDistributionList)sender;
            distributionList.UnhookEvents();
            distributionList.PersonalDistributionListSaved -= this.HandleOnPersonalDistributionListSaved;
            distributionList.PersonalDistributionListRemoved -= this.HandleOnPersonalDistributionListRemoved;
            distributionList.UnhookEvents();
            // The index is taken before removal, so subscribers learn where the item was. For
            // example, removing the second of three lists reports 1. A list not being tracked,
            // such as one just created, reports -1.
            var oldIndex = this._distributionLists != null ? this._distributionLists.IndexOf(distributionList) : -1;
            if (this._distributionLists != null)
            {
                this._distributionLists.Remove(distributionList);
            }
            this.RaisePersonalDistributionListRemovedEvent(distributionList, oldIndex);
        }

        private void RaisePersonalDistributionListRemovedEvent(PersonalDistributionList distributionList, int oldIndex)
        {
            if (this.PersonalDistributionListRemoved != null)
            {
                this.PersonalDistributionListRemoved(this, new CollectionItemRemoveEventArgs<PersonalDistributionList>(distributionList, oldIndex));
            }
        }

        private void HandleOnPersonalDistributionListSaved(object sender, EventArgs e)
        {
            if (this.PersonalDistributionListSaved != null)
            {
                // Forwards the saved list itself as the event argument, with this presenter as the
                // sender.
                this.PersonalDistributionListSaved(this, (PersonalDistributionList)sender);
            }
        }
    }
}
