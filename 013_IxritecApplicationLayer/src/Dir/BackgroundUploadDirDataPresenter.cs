/*
 * Keeps a list of the current user's monitoring answers whose digital process is in progress, and
 * raises DigitalProcessChanged on the UI context when the uploader or the session reports a change
 * for one of them. The constructor subscribes three handlers on the session singleton and Dispose
 * removes them, so an undisposed instance stays attached to the singleton.
 * GetMonitoringAnswerInProcessAsync fills the shared list in scheduled work. The handlers only
 * search that list, so only answers from the latest load can raise the event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Dir.Contract;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Core.Presenters;
using System.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Dir
{
    public class BackgroundUploadDirDataPresenter : UploadDirDataPresenter
    {
        /// <summary>
        /// Latest published list. It is null until the first load, so no event fires before then,
        /// and it is an empty list while a load runs.
        /// </summary>
        private List<HistoricalMonitoringAnswer> _monitoringAnswes;

        internal BackgroundUploadDirDataPresenter()
        {
            ApplicationSessionContext.Instance.DirUploader.UploadingStatusChanged += HandleOnDirUploaderOnUploadingStatusChanged;
            ApplicationSessionContext.Instance.DirMonitoringSuccessful += HandleOnInstanceOnDirMonitoringSuccessful;
            ApplicationSessionContext.Instance.DirMonitoringFailed += HandleOnInstanceOnDirMonitoringFailed;
        }

        public event EventHandler<HistoricalMonitoringAnswer> DigitalProcessChanged;
        public override UploadDirDataPresenterType Type => UploadDirDataPresenterType.Background;

        /// <summary>
        /// A null onlyCustomer loads answers for all customers; a non-null one narrows the filter
        /// to that customer's business-layer counterpart.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalMonitoringAnswer>> GetMonitoringAnswerInProcessAsync(Customers.Customer onlyCustomer = null)
        {
            var answers = new List<HistoricalMonitoringAnswer>();
            // The field gets a fresh empty list at once, and that same instance is the comparand
            // that marks this call as the current load.
            _monitoringAnswes = answers;
            List<HistoricalMonitoringAnswer> loaded = answers;

            await CustomTaskScheduler.Schedule(() =>
            {
                var monitoringAnswers =
                    ApplicationSessionContext.Instance.CurrentUser.BlUser.
                        MonitoringAnswers;

                var monitoringAnswersFilter = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();
                monitoringAnswersFilter.FilterDigitalMerchandisingMonitoringInProcessOnly();

                if (onlyCustomer != null)
                {
                    monitoringAnswersFilter.FilterMonitoringAnswersFilledForCustomers(new List<BusinessLayer.Customers.Customer>{onlyCustomer.BlCustomer});
                }

                monitoringAnswers.LoadItems(monitoringAnswersFilter);

                List<HistoricalMonitoringAnswer> monitoringAnswers2 = new List<HistoricalMonitoringAnswer>();

                foreach (var monitoringAnswer in monitoringAnswers)
                {
                    // An answer the filter kept is still dropped when DigitalProcessDuration has
                    // no start for it. For example, three filtered answers with one lacking a
                    // start give a list of two, sorted by DigitalProcessStart.
                    if (DigitalProcessDuration.Instance.GetStart(monitoringAnswer.MonitoringAnswerInternalId) != null)
                    {
                        var m = new HistoricalMonitoringAnswer(monitoringAnswer, new MonitoringDefinition(monitoringAnswer.MonitoringDefinition, monitoringAnswer.Customer));
                        monitoringAnswers2.Add(m);
                    }
                }

                // Only the finished list is published, and only if no later load replaced the
                // field, so the shared field never exposes half-built results.
                loaded = monitoringAnswers2.OrderBy(x=>x.DigitalProcessStart).ToList();
                // If the compare fails, this caller still receives its own sorted list through
                // loaded, but status events follow the newer load's list.
                Interlocked.CompareExchange(ref _monitoringAnswes, loaded, answers);
            });
            // Returns the sorted list if the scheduled work assigned it, otherwise the empty list
            // created at the start.
            return new CollectionPresenter<HistoricalMonitoringAnswer>(loaded);
        }

        public override void Dispose()
        {
            ApplicationSessionContext.Instance.DirUploader.UploadingStatusChanged -= HandleOnDirUploaderOnUploadingStatusChanged;
            ApplicationSessionContext.Instance.DirMonitoringSuccessful -= HandleOnInstanceOnDirMonitoringSuccessful;
            ApplicationSessionContext.Instance.DirMonitoringFailed -= HandleOnInstanceOnDirMonitoringFailed;
        }

        private void HandleOnDirUploaderOnUploadingStatusChanged(object sender, DirMetaDataPhotosStatus e)
        {
            OnDigitalProcessStatusChanged(e.MonitoringAnsId);
        }

        private void HandleOnInstanceOnDirMonitoringSuccessful(object sender, MonitoringDigitalMerchandisingAnaliseFinishEventArgs e)
        {
            OnDigitalProcessStatusChanged(e.MonitoringAnswer.MonitoringAnswerInternalId);
        }

        private void HandleOnInstanceOnDirMonitoringFailed(object sender, MonitoringDigitalMerchandisingAnaliseFinishEventArgs e)
        {
            OnDigitalProcessStatusChanged(e.MonitoringAnswer.MonitoringAnswerInternalId);
        }

        /// <summary>
        /// The id is matched only against the current list, so changes for answers outside the
        /// latest load raise nothing.
        /// </summary>
        private void OnDigitalProcessStatusChanged(int? monitoringAnsId)
        {
            if (DigitalProcessChanged != null && _monitoringAnswes != null)
            {
                HistoricalMonitoringAnswer monitoringAnswer =
                    _monitoringAnswes.FirstOrDefault(x => x.MonitoringAnswerInternalId == monitoringAnsId);

                if (monitoringAnswer != null)
                {
                    // The lookup runs on the raising thread and the invoke is posted to the UI
                    // context. The null-conditional call covers subscribers removed before the
                    // posted action runs.
                    ApplicationSessionContext.Instance.PostInUiContext(() => DigitalProcessChanged?.Invoke(this, monitoringAnswer));
                }

            }
        }
    }
}
