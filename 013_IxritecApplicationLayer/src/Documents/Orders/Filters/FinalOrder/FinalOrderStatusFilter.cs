/*
 * Final-order filter over a fixed list of eight order statuses, of which any number can be picked.
 * When applied, the selection is split in two: statuses the business layer keeps as order
 * statuses, and statuses that correspond to approval states. Both lists go to the builder in a
 * single call. For example, selecting Created and Shipped yields order statuses [Shipped] and
 * approval statuses [NotDetermined, NotApplicable].
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using BlOrders = Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderStatusFilter : FinalOrderManyFromManyFilter<OrderStatus>
    {
        internal FinalOrderStatusFilter() : base(FinalOrderFilterType.Status, GetAvailableValues(), SetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Builds a new list on each call, so every filter instance gets its own list of available
        /// values.
        /// </summary>
        private static IEnumerable<OrderStatus> GetAvailableValues()
        {
            return new List<OrderStatus>()
            {
                OrderStatus.Created, OrderStatus.WaitingForApproval, OrderStatus.Approved, OrderStatus.Rejected,
                OrderStatus.Cancelled, OrderStatus.Accepted, OrderStatus.Delivered, OrderStatus.Shipped
            };
        }

        /// <summary>
        /// Both helpers enumerate the same selection. An empty selection gives two empty lists,
        /// which are still passed to the builder.
        /// </summary>
        private static Task SetFilter(FinalOrderCollectionFilterBuilder filter, IEnumerable<OrderStatus> orderStatuses)
        {
            var orderFilterStatuses = PrepareOrderFilterStatusesDeliveredShippedAndAccepted(orderStatuses);
            var orderFilterApprovalStatuses = PrepareOrderFilterApprovalStatuses(orderStatuses);
            filter.FilterFinalOrdersWithStatusesOrWithCreateStatusWithApprovalStatuses(orderFilterStatuses,
                orderFilterApprovalStatuses);

            return Task.FromResult(0);
        }

        /// <summary>
        /// Only Accepted, Delivered, Shipped and Cancelled map to business-layer order statuses; every other
        /// selection is ignored here and handled as an approval status.
        /// </summary>
        private static List<BlOrders.OrderStatus> PrepareOrderFilterStatusesDeliveredShippedAndAccepted(
            IEnumerable<Documents.Orders.OrderStatus> orderStatuses)
        {
            var result = new List<BlOrders.OrderStatus>();

            // A status that appears twice in the selection is added twice.
            foreach (var orderStatus in orderStatuses)
            {
                // Each of these four cases maps to the business-layer order status of the same
                // name.
                switch (orderStatus)
                {
                    case Documents.Orders.OrderStatus.Accepted:
                        result.Add(BlOrders.OrderStatus.Accepted);
                        break;
                    case Documents.Orders.OrderStatus.Delivered:
                        result.Add(BlOrders.OrderStatus.Delivered);
                        break;
                    case Documents.Orders.OrderStatus.Shipped:
                        result.Add(BlOrders.OrderStatus.Shipped);
                        break;
                    case Documents.Orders.OrderStatus.Cancelled:
                        result.Add(BlOrders.OrderStatus.Cancelled);
                        break;
                }                
            } 

            return result;
        }

        /// <summary>
        /// Maps the approval-related selections. Accepted, Delivered, Shipped and Cancelled match
        /// no case here and add nothing, because the other helper covers them.
        /// </summary>
        private static List<OrderApprovalStatus> PrepareOrderFilterApprovalStatuses(
            IEnumerable<Documents.Orders.OrderStatus> orderStatuses)
        {
            var result = new List<OrderApprovalStatus>();
            
            foreach (var orderStatus in orderStatuses)
            {
                switch (orderStatus)
                {
                    // Created covers two approval states, so selecting it adds both NotDetermined
                    // and NotApplicable.
                    case Documents.Orders.OrderStatus.Created:
                        result.Add(OrderApprovalStatus.NotDetermined);
                        result.Add(OrderApprovalStatus.NotApplicable);
                        break;
                    // The remaining three cases map one-to-one to approval statuses of the same
                    // name.
                    case Documents.Orders.OrderStatus.WaitingForApproval:
                        result.Add(OrderApprovalStatus.WaitingForApproval);
                        break;
                    case Documents.Orders.OrderStatus.Approved:
                        result.Add(OrderApprovalStatus.Approved);
                        break;
                    case Documents.Orders.OrderStatus.Rejected:
                        result.Add(OrderApprovalStatus.Rejected);
                        break;
                }
            }
            
            return result;
        }
    }
}
