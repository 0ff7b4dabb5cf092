/*
 * Presents absences as two lists, pending and processed, both built from one lazily obtained
 * business-layer AbsenceCollection. Each list is made by reloading that shared collection with a
 * status filter and wrapping every loaded item in an Absence tied to this presenter. The pending
 * list is cached until LoadPendingAbsences replaces it, while the processed list is rebuilt on
 * every request. Loading runs inside CustomTaskScheduler.Schedule, and the events declared here
 * are raised from the Commands part of this class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Absences;

namespace Ixritec.ApplicationLayer.Absences
{
    public partial class AbsencesPresenter
    {
        #region Private members

        /// <summary>
        /// Factory for the business collection, invoked only from the AbsenceCollection getter
        /// while the cached field is null.
        /// </summary>
        private readonly Func<AbsenceCollection> _getAbsenceCollectionFunc;

        private AbsenceCollection _absenceCollection;
        /// <summary>
        /// Null until the first pending load; afterwards it is only ever replaced as a whole by
        /// LoadPendingAbsences.
        /// </summary>
        private CollectionPresenter<Absence> _pendingAbsences;
        #endregion

        #region Constructors

        internal AbsencesPresenter(Func<AbsenceCollection> getAbsenceCollectionFunc)
        {
            _getAbsenceCollectionFunc = getAbsenceCollectionFunc;
        }

        #endregion

        #region Events

        public event EventHandler<CollectionItemAddEventArgs<Absence>> RequestAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<Absence>> RequestRemoved;
        public event EventHandler<CollectionItemAddEventArgs<Absence>> AbsenceAdded;

        #endregion

        #region Public and internal properties

        internal AbsenceCollection AbsenceCollection
        {
            get
            {
                // If the factory returns null, the next access calls it again.
                if (_absenceCollection == null) _absenceCollection = _getAbsenceCollectionFunc();
                return _absenceCollection;
            }
        }

        #endregion

        #region Public methods

        public async Task<CollectionPresenter<Absence>> GetPendingAbsences()
        {
            // Loads only on first use; later calls return the cached list until a Raise method
            // reloads it.
            if (_pendingAbsences == null) await LoadPendingAbsences();
            return _pendingAbsences;
        }

        public async Task<CollectionPresenter<Absence>> GetProcessedAbsences()
        {
            var result = default(CollectionPresenter<Absence>);
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       result = GetAbsences(GetProcessedFilterBuilder());
                                                   });
            return result;
        }

        #endregion

        #region Non-public methods
        
        private async Task LoadPendingAbsences()
        {
                await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       _pendingAbsences = GetAbsences(GetPendingFilterBuilder());
                                                   });
        }

        private CollectionPresenter<Absence> GetAbsences(AbsenceCollectionFilterBuilder filterBuilder)
        {
            // Pending and processed loads both go through this one shared collection, so each
            // result is copied into a new list of wrappers right after LoadItems instead of being
            // kept as a view of the collection.
            AbsenceCollection.LoadItems(filterBuilder);
            var discounts = new List<Absence>();
            foreach (var absence in AbsenceCollection)
            {
                discounts.Add(new Absence(absence, this));
            }
            return new CollectionPresenter<Absence>(discounts);
        }

        private AbsenceCollectionFilterBuilder GetPendingFilterBuilder()
        {
            var filterBuilder = new AbsenceCollectionFilterBuilder();
            filterBuilder.FilterOnlyAbsencesWithStatuses(BusinessLayer.Absences.AbsenceStatus.Pending);
            // Ascending date order defines the positions reported with RequestAdded and
            // RequestRemoved events.
            filterBuilder.OrderByDateDirection(BusinessLayer.Infrastructure.SortingDirection.Ascending);
            return filterBuilder;
        }

        /// <summary>
        /// Absences already decided by the approver, approved or rejected, sorted by date
        /// ascending.
        /// </summary>
        private AbsenceCollectionFilterBuilder GetProcessedFilterBuilder()
        {
            var filterBuilder = new AbsenceCollectionFilterBuilder();
            filterBuilder.FilterOnlyAbsencesWithStatuses(BusinessLayer.Absences.AbsenceStatus.Approved, BusinessLayer.Absences.AbsenceStatus.Rejected);
            filterBuilder.OrderByDateDirection(BusinessLayer.Infrastructure.SortingDirection.Ascending);
            return filterBuilder;
        }

        #endregion
    }
}
