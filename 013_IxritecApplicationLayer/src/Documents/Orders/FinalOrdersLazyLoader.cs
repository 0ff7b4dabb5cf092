using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using blFinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
using blFinalOrderCollection = Ixritec.BusinessLayer.Documents.Orders.FinalOrderCollection;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which loads final orders lazily i.e. prevents overload of UI thread as final order can load
    /// whole list of ordered products of current customer.
    /// </summary>
    public class FinalOrdersLazyLoader
    {
        private Func<blFinalOrder, FinalOrder> _finalOrderCreateAction;
        private readonly blFinalOrderCollection _loadedCollection;
        private int _count;
        /// <summary>
        /// Number of distinct creation days per batch, not number of orders; adjustable through
        /// LoadStep.
        /// </summary>
        private int _loadStep = 5;
        internal FinalOrdersLazyLoader(blFinalOrderCollection loadedCollection, Func<blFinalOrder, FinalOrder> finalOrderCreateAction)
        {
            _loadedCollection = loadedCollection;
            // Snapshot of the collection size; Insert keeps it in step when orders are added
            // later, so HasNextBatch stays correct without re-reading the collection.
            _count = _loadedCollection.Count;
            _finalOrderCreateAction = finalOrderCreateAction;
            LoadedFinalOrders = new List<FinalOrder>();
        }

        /// <summary>
        /// Returns a value of this object which indicates whether there are more final orders to present.
        /// </summary>
        public bool HasNextBatch
        {
            get { return _count > LoadedFinalOrders.Count; }
        }

        /// <summary>
        /// Holds every order handed out so far, in collection order; its Count is also the index
        /// where the next batch starts reading.
        /// </summary>
        internal List<FinalOrder> LoadedFinalOrders { get; }

        /// <summary>
        /// Returns a value which indicates how many days of orders are about to be loaded with next call of 
        /// <see cref="GetNextBatchAsync"/>.
        /// </summary>
        public int LoadStep
        {
            get { return _loadStep; }
            set
            {
                // Zero or a negative step would make every batch empty, so callers could never
                // advance past the first order.
                if(value <= 0)
                    throw new ArgumentException("LoadStep must be greater than 0");
                _loadStep = value;
            }
        }

        /// <summary>
        /// Returns an awaitable task which when awaited returns list of final orders grouped by <see cref="LoadStep"/> field.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<FinalOrder>> GetNextBatchAsync()
        {
            List<FinalOrder> result = new List<FinalOrder>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (HasNextBatch)
                {
                    DateTime? newDate = null;
                    int numOfNewDates = 0;
                    // Assumes the collection is ordered so that orders of one day sit next to each
                    // other; a day seen again after another day would count as a new day.
                    for (int i = LoadedFinalOrders.Count; i < _loadedCollection.Count; i++)
                    {
                        blFinalOrder order = _loadedCollection.GetFinalOrderAtIndex(i);
                        // Comparing with a null DateTime? is always unequal, so the first order
                        // always opens day one. With LoadStep 5 and orders on days A,A,B,C,D,E,F,
                        // the batch takes the six orders of A to E and stops at F.
                        if (order.CreatedDate.Date != newDate)
                        {
                            newDate = order.CreatedDate.Date;
                            numOfNewDates++;
                        }

                        // Stops before adding the first order of day LoadStep+1, so that order
                        // starts the next batch.
                        if (numOfNewDates > LoadStep)
                            break;

                        result.Add(_finalOrderCreateAction(order));
                    }
                }
            });
            // Appended only after the scheduled work finishes, so the loop reads a stable Count;
            // calling this again before the previous call completes would read the same start
            // index and return duplicates.
            LoadedFinalOrders.AddRange(result);
            return result;
        }

        internal void Insert(int index, FinalOrder finalOrder)
        {
            // Only orders already handed out are placed into the list; an index at or past the
            // loaded range is left for a later batch, which picks it up through the raised count.
            if (index < LoadedFinalOrders.Count)
                LoadedFinalOrders.Insert(index, finalOrder);
            _count++;
        }

        /// <summary>
        /// Drops the factory only; calling GetNextBatchAsync afterwards while more orders remain
        /// would invoke a null delegate.
        /// </summary>
        internal void Dipsose()
        {
            _finalOrderCreateAction = null;
        }

    }
}
