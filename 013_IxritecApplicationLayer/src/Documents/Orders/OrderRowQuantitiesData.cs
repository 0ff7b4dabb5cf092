/*
 * Builds, once, the list of quantity rows shown for one order row from the business-layer
 * quantities with status D, N, R and M, in that order. A default D row made from the constructor
 * values fills in when the collection has none. Consecutive rows with equal quantity are
 * collapsed, the last row is always kept, and IsAllSame marks the case where two rows remain and
 * both match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderRowQuantitiesData
    {
        private const int ListSizeToShowArrow = 2;
        OrderRowQuantityCollection _orderRowQuantityCollection;
        OrderRowQuantity _defaultOrderedRowQuantity;
        List<OrderRowQuantity> _visibledQuantities;

        /// <summary>
        /// Set only by InitializeQuantities, so it reads false until GetVisibledQuantitiesAsync has
        /// run once.
        /// </summary>
        public bool IsAllSame { get; private set; }

        public OrderRowQuantitiesData(OrderRowQuantityCollection orderRowQuantityCollection, decimal orderedRowQuantity, string orderedRowUnitName, decimal? orderedRowAtomicQuantity)
        {
            _orderRowQuantityCollection = orderRowQuantityCollection;
            // Built from the row's own values and used only when the collection holds no D
            // quantity.
            _defaultOrderedRowQuantity = new OrderRowQuantity(OrderItemQtyStatus.D, orderedRowQuantity, orderedRowUnitName, orderedRowAtomicQuantity);

        }

        /// <summary>
        /// Builds the list on the first call only, inside CustomTaskScheduler.Schedule; later calls
        /// return the same list instance.
        /// </summary>
        public async Task<List<OrderRowQuantity>> GetVisibledQuantitiesAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_visibledQuantities == null)
                    InitializeQuantities();
            });
            return _visibledQuantities;
        }

        private void InitializeQuantities()
        {
            List<OrderRowQuantity> temp = new List<OrderRowQuantity>();
            // Holds at most one entry per status, since GetSortedList takes the first entry of
            // each.
            var list = GetSortedList();

            if (!list.Any(item => item.Status == OrderItemQtyStatus.D))
                temp.Add(_defaultOrderedRowQuantity);

            list.ForEach(t => temp.Add(new OrderRowQuantity(t)));

            List<OrderRowQuantity> visibledQuantities = new List<OrderRowQuantity>();
            OrderRowQuantity prewData = null;
            // Each row is compared with the row just before it in temp, not with the last row
            // kept; temp is never empty because it holds either the collection's D row or the
            // default.
            foreach (var rowData in temp)
            {
                if (prewData == null)
                    visibledQuantities.Add(rowData);
                else
                {
                    if (!prewData.CompareByAtomicQty(rowData))
                        visibledQuantities.Add(rowData);
                }
                prewData = rowData;
            }

            // The last row is always shown; Contains uses reference equality because
            // OrderRowQuantity does not override Equals.
            if (!visibledQuantities.Contains(temp.Last()))
                visibledQuantities.Add(temp.Last());

            // For example, with D, N and R all at 10 pieces, D is kept, N and R are dropped, and R
            // is re-added as last, leaving [D, R], so IsAllSame is true.
            IsAllSame = visibledQuantities.Count == ListSizeToShowArrow && visibledQuantities[0].CompareByAtomicQty(visibledQuantities[1]);

            _visibledQuantities = visibledQuantities;
        }

        private List<BusinessLayer.Documents.Orders.OrderRowQuantity> GetSortedList()
        {
            // Loads the collection before reading it, then keeps the first D, N, R and M entries
            // in that fixed order, skipping missing statuses.
            _orderRowQuantityCollection.LoadItems();
            List<BusinessLayer.Documents.Orders.OrderRowQuantity> orderRowQuantityList = _orderRowQuantityCollection.ToList();

            List<BusinessLayer.Documents.Orders.OrderRowQuantity> visibleOrderRowQuantity = new List<BusinessLayer.Documents.Orders.OrderRowQuantity>();

            BusinessLayer.Documents.Orders.OrderRowQuantity defaultOrderedQuantity = orderRowQuantityList.FirstOrDefault(row => row.Status == OrderItemQtyStatus.D);
            BusinessLayer.Documents.Orders.OrderRowQuantity orderedPromoQuantity = orderRowQuantityList.FirstOrDefault(row => row.Status == OrderItemQtyStatus.N);
            BusinessLayer.Documents.Orders.OrderRowQuantity repackedQuantity = orderRowQuantityList.FirstOrDefault(row => row.Status == OrderItemQtyStatus.R);
            BusinessLayer.Documents.Orders.OrderRowQuantity remainedQuantity = orderRowQuantityList.FirstOrDefault(row => row.Status == OrderItemQtyStatus.M);
            if (defaultOrderedQuantity != null)
                visibleOrderRowQuantity.Add(defaultOrderedQuantity);
            if (orderedPromoQuantity != null)
                visibleOrderRowQuantity.Add(orderedPromoQuantity);
            if (repackedQuantity != null)
                visibleOrderRowQuantity.Add(repackedQuantity);
            if (remainedQuantity != null)
                visibleOrderRowQuantity.Add(remainedQuantity);

            return visibleOrderRowQuantity;
        }
    }
}
