/*
 * Turns an already loaded business-layer historical payment collection into application-layer
 * payments the first time they are requested, and relays a payment's cancellation as an event
 * raised on the UI context. Each payment it creates receives HandleHistoricalPaymentCancelled as
 * its callback, so the event can carry the payment's position in the cached list.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.ReceivablePayments.Data;
using Ixritec.BusinessLayer.ReceivablePayments;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class HistoricalReceivablePaymentListPresenter
    {
        private readonly HistoricalReceivablePaymentCollection _loadedHistoricalPaymentCollection;

        private List<HistoricalReceivablePayment> _historicalPayments;



        internal HistoricalReceivablePaymentListPresenter(HistoricalReceivablePaymentCollection loadedHistoricalPaymentCollection)
        {
            _loadedHistoricalPaymentCollection = loadedHistoricalPaymentCollection;
        }


        public event EventHandler<HistoricalReceivablePaymentCanceledEventArgs> HistoricalPaymentCanceled;


        public async Task<CollectionPresenter<HistoricalReceivablePayment>> GetHistoricalPaymentsAsync()
        {
            // The list is built once and cached. A call that arrives while the first load is still
            // awaiting sees the empty placeholder list assigned below and gets a presenter over
            // it.
            if (_historicalPayments == null)
            {
                _historicalPayments = new List<HistoricalReceivablePayment>();

                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                    {
                        _historicalPayments = _loadedHistoricalPaymentCollection.Select(x => new HistoricalReceivablePayment(x, HandleHistoricalPaymentCancelled)).ToList();
                    });
            }

            return new CollectionPresenter<HistoricalReceivablePayment>(_historicalPayments);
        }

        private void HandleHistoricalPaymentCancelled(HistoricalReceivablePayment historicalReceivablePayment)
        {
            if (_historicalPayments != null)
            {
                // Payments that are not in the cached list are ignored, and no event is raised for
                // them.
                int indexOfItem = _historicalPayments.IndexOf(historicalReceivablePayment);
                if (indexOfItem >= 0)
                {
                    // Copied to a local so that the handler checked for null is the one later
                    // invoked on the UI context.
                    var eventHandler = HistoricalPaymentCanceled;
                    if (eventHandler != null)
                    {
                        ApplicationSessionContext.Instance.PostInUiContext(() => eventHandler(this, new HistoricalReceivablePaymentCanceledEventArgs(historicalReceivablePayment, indexOfItem)));
                    }
                }
            }
        }
    }
}
