/*
 * Loads a customer's order commitments, both open (read-only) and settled, inside the custom task
 * scheduler and wraps each list in a CollectionPresenter. GetReadOnlyCommitmentsAsync caches its
 * latest list and gives every wrapped commitment SettledCommitmentCreated as a callback. When one
 * of those commitments is settled, the callback removes it from the cached list. It then posts a
 * removal event and an addition event to the UI context, so views can move the item from the open
 * collection to the settled one. If settlement happens before any open list was loaded, the
 * callback loads one first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;
using CommitmentCollectionFilterBuilder = Ixritec.BusinessLayer.Budgets.CommitmentCollectionFilterBuilder;

namespace Ixritec.ApplicationLayer.Budgets                                                            
{
    public class CommitmentsPresenter
    {
        #region Fields

        private readonly Customers.Customer _customer;
        /// <summary>
        /// Stays null until GetReadOnlyCommitmentsAsync has completed once. After that it is the
        /// same list object that was passed to the last presenter, and each reload replaces it.
        /// </summary>
        private List<ReadOnlyCommitment> _readOnlyCommitments;

        #endregion

        #region Ctor

        internal CommitmentsPresenter(Customers.Customer customer)
        {
            _customer = customer;
        }

        #endregion

        #region Events

        public event EventHandler<CollectionItemAddEventArgs<SettledCommitment>> SettledCommitmentAdded;
        
        public event EventHandler<CollectionItemRemoveEventArgs<ReadOnlyCommitment>> ReadOnlyCommitmentRemoved;

        #endregion

        #region Public Methods

        public async Task<CollectionPresenter<ReadOnlyCommitment>> GetReadOnlyCommitmentsAsync()
        {
            List<ReadOnlyCommitment> readOnlyCommitments = new List<ReadOnlyCommitment>();
            // The business-layer calls and wrapping run inside the scheduled work. The local list
            // is filled there and is read only after the await returns.
            await CustomTaskScheduler.Schedule(() =>
            {
                ReadOnlyCommitmentCollection readOnlyCommitment = _customer.BlCustomer.GetReadOnlyCommitments(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var filter = new CommitmentCollectionFilterBuilder();
                // Only Order commitments are loaded, which is what lets the foreach below cast
                // each item to ReadOnlyOrderCommitment. An item of any other type would make that
                // implicit cast throw.
                filter.FilterCommitmentsWithType(CommitmentType.Order);
                readOnlyCommitment.LoadItems(filter);
                foreach (Ixritec.BusinessLayer.Budgets.ReadOnlyOrderCommitment blReadOnlyCommitment in readOnlyCommitment)
                {
                    readOnlyCommitments.Add(ReadOnlyCommitment.Create(blReadOnlyCommitment, _customer, SettledCommitmentCreated));
                }
            });

            var presenter = new CollectionPresenter<ReadOnlyCommitment>(readOnlyCommitments);
            // Assigned after the presenter is built. Settlement callbacks therefore search
            // whichever list was loaded most recently.
            _readOnlyCommitments = readOnlyCommitments;
            return presenter;
        }

        public async Task<CollectionPresenter<SettledCommitment>> GetSettledCommitmentsAsync()
        {
            List<SettledCommitment> settledCommitments = new List<SettledCommitment>();
            await CustomTaskScheduler.Schedule(() =>
            {
                SettledCommitmentCollection settledCommitment = _customer.BlCustomer.GetSettledCommitments(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var filter = new CommitmentCollectionFilterBuilder(); 
                filter.FilterCommitmentsWithType(CommitmentType.Order);                
                settledCommitment.LoadItems(filter);
                foreach (var blSettledCommitment in settledCommitment)
                {
                    settledCommitments.Add(SettledCommitment.Create(blSettledCommitment, _customer));
                }
            });

            return new CollectionPresenter<SettledCommitment>(settledCommitments);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matches the settled source by CommitmentInternalId rather than by reference, so a
        /// reloaded list with new wrapper objects still finds it. Example: cached ids [7, 9, 12]
        /// and source id 9 give index 1. Id 9 is removed, and the removal event reports index 1.
        /// </summary>
        private async Task SettledCommitmentCreated(ReadOnlyCommitment source, SettledCommitment settledCommitment)
        {
            await InitReadOnlyCommitmentsIfNeeded();
            int index = 0;
            foreach (ReadOnlyCommitment path in _readOnlyCommitments)
            {
                if (path.BlReadOnlyCommitment.CommitmentInternalId == source.BlReadOnlyCommitment.CommitmentInternalId)
                {
                    break;
                }
                index++;
            }

            // When no id matched, the loop leaves index equal to Count, for example 3 for a
            // three-item list. That case throws instead of removing a wrong entry.
            if (index >= _readOnlyCommitments.Count)
            {
                throw new InvalidDataException(nameof(ReadOnlyCommitment));
            }

            // The item is removed before the events are posted. The index in the removal event is
            // its position before removal.
            _readOnlyCommitments.RemoveAt(index);
            RaiseReadOnlyCommitmentRemovedEvent(source, index);
            RaiseSettledCommitmentAddedEvent(settledCommitment);
        }

        /// <summary>
        /// Lazy load. A load triggered here goes through GetReadOnlyCommitmentsAsync, so the
        /// freshly created wrappers also receive this same callback.
        /// </summary>
        private async Task InitReadOnlyCommitmentsIfNeeded()
        {
            if (_readOnlyCommitments == null)
            {
                await GetReadOnlyCommitmentsAsync();
            }
        }

        private void RaiseSettledCommitmentAddedEvent(SettledCommitment settledCommitment)
        {
            // The delegate is copied so that the null check and the later invocation use the same
            // handler list. Handlers do not run here. They are posted to the UI context, and the
            // new settled item is reported at index 0.
            var eventCopy = SettledCommitmentAdded;
            if (eventCopy != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventCopy(this, new CollectionItemAddEventArgs<SettledCommitment>(settledCommitment, 0)); });
            }
        }

        private void RaiseReadOnlyCommitmentRemovedEvent(ReadOnlyCommitment readOnlyCommitment, int index)
        {
            var eventCopy = ReadOnlyCommitmentRemoved;
            if (eventCopy != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventCopy(this, new CollectionItemRemoveEventArgs<ReadOnlyCommitment>(readOnlyCommitment, index)); });
            }
        }

        #endregion
    }
}
