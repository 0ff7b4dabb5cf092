/*
 * Creates new absence requests and raises the presenter's collection-change events for pending and
 * processed absences. Each Raise method finds the absence by internal id in a list from
 * AbsencesPresenter and passes that position with the event. Business-layer calls run through
 * CustomTaskScheduler.Schedule. The pending list is the cached one that LoadPendingAbsences
 * replaces, so whether the reload or the index lookup comes first decides which list the index
 * refers to.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Absences;

namespace Ixritec.ApplicationLayer.Absences
{
    public partial class AbsencesPresenter //Commands
    {
        public async Task<AbsenceRequest> GetNewRequest()
        {
            // Assigned inside the scheduled lambda and read only after the await has completed.
            var requestBl = default(BusinessLayer.Absences.AbsenceRequest);
            await CustomTaskScheduler.Schedule(() =>
            {
                requestBl = AbsenceCollection.GetNewRequest();
            });
            return new AbsenceRequest(requestBl, this);
        }

        internal async Task RaiseAbsenceRequestAddedAsync(Absence absence)
        {
            // Reload first so the lookup below searches a list that already contains the new
            // request; if the request is missing from the list, the index comes out as the list's
            // item count.
            await LoadPendingAbsences();
            var currentAbsence = absence;
            var index = await GetAbsenceIndexAsync(currentAbsence, await GetPendingAbsences());
            OnRequestAdded(new CollectionItemAddEventArgs<Absence>(absence, index));
        }

        internal async Task RaiseAbsenceRemovedAsync(Absence absence)
        {
            var currentAbsence = absence;
            // The index is taken from the cached list as it stood before the reload on the next
            // line, so it is the position the item held before reloading.
            var index = await GetAbsenceIndexAsync(currentAbsence, await GetPendingAbsences());
            await LoadPendingAbsences();
            OnRequestRemoved(new CollectionItemRemoveEventArgs<Absence>(absence, index));
        }

        internal async Task RaiseAbsenceAddedAsync(Absence absence)
        {
            var currentAbsence = absence;
            // GetProcessedAbsences builds a fresh list on every call, so no reload is needed here.
            var index = await GetAbsenceIndexAsync(currentAbsence, await GetProcessedAbsences());
            OnAbsenceAdded(new CollectionItemAddEventArgs<Absence>(absence, index));
        }

        protected virtual void OnRequestAdded(CollectionItemAddEventArgs<Absence> e)
        {
            RequestAdded?.Invoke(this, e);
        }

        protected virtual void OnRequestRemoved(CollectionItemRemoveEventArgs<Absence> e)
        {
            RequestRemoved?.Invoke(this, e);
        }

        protected virtual void OnAbsenceAdded(CollectionItemAddEventArgs<Absence> e)
        {
            AbsenceAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Linear scan by AbsenceInternalId that returns the position of the first match, or the
        /// item count when nothing matches; for example, ids 5, 8, 9 give 1 for id 8 and 3 for id
        /// 7.
        /// </summary>
        private async Task<int> GetAbsenceIndexAsync(Absence absence, CollectionPresenter<Absence> collectionPresenter)
        {
            var index = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var currentAbsence in collectionPresenter)
                {
                    if (currentAbsence.AbsenceBl.AbsenceInternalId == absence.AbsenceBl.AbsenceInternalId)
                        break;
                    index++;
                }
            });
            return index;
        }
    }
}
