/*
 * Presents one quantity of an order row: its status, quantity, unit name and a quantity in base
 * units used to compare rows across units, with the reason item loaded lazily.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderRowQuantity
    {
        System.Lazy<CodelistItem> _reason;

        internal OrderRowQuantity(BusinessLayer.Documents.Orders.OrderRowQuantity orderRowQuantitybl)
        {
            Status = orderRowQuantitybl.Status;
            Quantity = orderRowQuantitybl.Qty;
            PackageUnitName = orderRowQuantitybl.PackageUnitName;
            // The base-unit quantity is Quantity times PackageUnitQty when that is set, otherwise
            // Quantity times the product package quantity; e.g. 3 packages of 12 give 36. With
            // neither, it stays null.
            if (!orderRowQuantitybl.PackageUnitQty.HasValue)
            {
                if (orderRowQuantitybl.ProductPackage != null)
                    AtomicQuantity = orderRowQuantitybl.ProductPackage.Qty * Quantity;
            }
            else
            {
                AtomicQuantity = Quantity * orderRowQuantitybl.PackageUnitQty;
            }

            // The CodelistItem is built on the first read of Value, and only if the business row
            // has a reason.
            _reason = new Lazy<CodelistItem>(() => {
               return orderRowQuantitybl.Reason == null ? null : new CodelistItem(orderRowQuantitybl.Reason);
            }); 
        }

        internal OrderRowQuantity(OrderItemQtyStatus status, decimal qty, string packageUnitName, decimal? atomicQuantity)
        {
            Status = status;
            Quantity = qty;
            PackageUnitName = packageUnitName;
            AtomicQuantity = atomicQuantity;
            // Rows made from plain values never have a reason.
            _reason = new Lazy<CodelistItem>(() => { return null; });
        }

        public OrderItemQtyStatus Status { get; }

        public decimal Quantity { get; }

        public string PackageUnitName { get; }

        internal decimal? AtomicQuantity { get; }

        /// <summary>
        /// Reads the lazy value inside CustomTaskScheduler.Schedule, so the first access builds the
        /// item there.
        /// </summary>
        public async Task<CodelistItem> GetReasonAsync()
        {
            CodelistItem reason = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                reason = _reason.Value;
            });

            return reason;
        }

        /// <summary>
        /// Uses base-unit quantities when both sides have one; otherwise the rows are equal only if
        /// unit names and quantities both match, so 24 pieces and 2 boxes without base quantities
        /// compare unequal.
        /// </summary>
        internal bool CompareByAtomicQty(OrderRowQuantity data)
        {
            bool result = false;

            if (AtomicQuantity.HasValue && data.AtomicQuantity.HasValue)
            {
                result = Decimal.Compare(AtomicQuantity.Value, data.AtomicQuantity.Value) == 0;
            }
            else if (PackageUnitName.Equals(data.PackageUnitName))
            {
                result = Decimal.Compare(Quantity, data.Quantity) == 0;
            }
            return result;
        }
    }
}
