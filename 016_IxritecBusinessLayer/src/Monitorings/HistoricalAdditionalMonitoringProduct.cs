/*
 * Tracks whether an additional product belongs to a historical monitoring and keeps the stored
 * list in step with that state. Add and Remove each change the state only from the opposite state,
 * record the change through the storage proxy, and then raise StateChanged. A repeated call in the
 * same state does nothing, so no duplicate insert or remove reaches the proxy and no event fires.
 */
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalAdditionalMonitoringProduct : HistoricalMonitoringProduct
   {
      public event EventHandler StateChanged;

      private readonly HistoricalMonitoringAnswerStorageProxy _historicalMonitoringAnswerStorageProxy;

      /// <summary>
      /// The proxy is kept here as well as passed to the base, so that Add and Remove can write to
      /// it.
      /// </summary>
      internal HistoricalAdditionalMonitoringProduct(int productId, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy, AdditionalMonitoringProductState state)
         : base(productId, historicalMonitoringAnswerStorageProxy)
      {
         _historicalMonitoringAnswerStorageProxy = historicalMonitoringAnswerStorageProxy;
         State = state;
      }

      public override MonitoringProductType Type => MonitoringProductType.Additional;

      public AdditionalMonitoringProductState State { get; private set; }

      public void Add()
      {
         if (State.Equals(AdditionalMonitoringProductState.NotAdded))
         {
            // State is updated before the event is raised, so handlers read the new value.
            State = AdditionalMonitoringProductState.Added;
            _historicalMonitoringAnswerStorageProxy.InsertProduct(ProductInternalId);
            if (StateChanged != null)
            {
               StateChanged.Invoke(this, EventArgs.Empty);
            }
         }
      }

      public void Remove()
      {
         if (State.Equals(AdditionalMonitoringProductState.Added))
         {
            // The reverse of Add: the product is removed from storage and listeners are told of
            // the change.
            State = AdditionalMonitoringProductState.NotAdded;
            _historicalMonitoringAnswerStorageProxy.RemoveProduct(ProductInternalId);
            if (StateChanged != null)
            {
               StateChanged.Invoke(this, EventArgs.Empty);
            }
         }
      }
   }
}
