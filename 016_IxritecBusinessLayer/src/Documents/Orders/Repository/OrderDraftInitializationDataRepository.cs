/*
 * Creates an order draft from an existing saved order. Depending on the initialization type, it
 * either copies the order's header row into TemporaryOrder with one SQL insert-select or builds
 * the draft through a caller-supplied factory. Both public overloads feed into the private
 * InitializeOrderDraft and differ only in how that factory builds the draft. Whichever path runs,
 * the source order's totals are then copied onto the draft, its after-initialization step runs,
 * and the order's temporary repository updates the initialization fields, in that order.
 * CustomInitializeOrderDraft instead runs a configured SQL script and reloads the customer's
 * drafts to fetch the new one.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    class OrderDraftInitializationDataRepository
    {
        /// <summary>
        /// The left outer join keeps the Order_tab row even when it has no Order_tabExt row; the
        /// extension columns then come through as null. The %...% tokens are not SQL parameters:
        /// they are replaced in the text with a column name or null before the query runs.
        /// OrderNumber and both signature columns are always inserted as null. If no Order_tab row
        /// matches the id, the select returns nothing and no row is inserted.
        /// </summary>
        const string InitOrderStatement = @"
         insert into TemporaryOrder(
            OrderInternalId,
            OrderNumber,
            DeliveryDate,
            DeliveryRemark,
            OrderType,
            OrderStatus,
            TemplateInternalId,
            BillToInternalId,
            ShipToInternalId,
            PayerInternalId,
            TotalValueWithoutVAT,
            TotalValue,
            TotalValueWithoutDiscountsAndVAT,
            RoundTotalValue,
            TotalWeight,
            TotalVolume,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            CustomerSignature,
            CustomerSignatureText,
            CustomerInternalId,
            SalesTeamInternalId,
            PaymentTermInternalId, 
            WholesalerInternalId,
            Identifier,
            PONumber,
            ReservedText,
            ReservedInteger,
            ReservedDecimal,
            Note)
         select
            @newOrdTid,
            null,
            %ORDER_DELIVERYDATE%, 
            %ORDER_DELIVERY%, 
            @orderType,
            @draftStatus,
            @templateOrdTid, 
            Order_tab.ORD_BillTo_ID,
            Order_tab.ORD_ShipTo_ID, 
            Order_tab.ORD_Payer_ID,
            Order_tab.ORD_Total,
            Order_tab.ORD_TotalD,
            Order_tab.ORD_TotalR,
            Order_tab.ORD_RoundSum,
            Order_tab.ORD_TotalWeight,
            Order_tab.ORD_TotalVolume,
            Order_tab.ORD_CL1,
            Order_tab.ORD_CL2, 
            Order_tab.ORD_CL3, 
            Order_tab.ORD_CL4, 
            Order_tab.ORD_CL5, 
            Order_tab.ORD_CL6,
            null, 
            null, 
            @customerId,
            Order_tab.ST_ID,
            Order_tab.PT_ID,
            Order_tab.DST_ID,
            %ORDER_IDENTIFIER%,
            %ORDER_CUSID%,
            Order_tabExt.ORDE_TReserved,
            Order_tabExt.ORDE_LReserved,
            Order_tabExt.ORDE_NReserved,
            Order_tabExt.ORDE_Note
         from Order_tab
              left outer join Order_tabExt
                   on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @originalOrderInternalId";

        /// <summary>
        /// The fallback factory builds the draft from the activity's customer, the order's sales
        /// team, the activity and parentCostCenter. parentCostCenter is also passed on for the SQL
        /// path.
        /// </summary>
        internal OrderDraft InitializeOrderDraft(Order order, CodelistItem orderType, CustomerActivity activity, OrderDraftInitializationDataType initializationDataType, int? templateInternalId = null,CodelistItem parentCostCenter=null)
        {
            return InitializeOrderDraft(order, orderType, activity.Customer, initializationDataType, templateInternalId, () => new OrderDraft(activity.Customer, order.SalesTeam, orderType, activity,parentCostCenter),parentCostCenter);
        }

        /// <summary>
        /// Same as the activity overload, but the fallback draft is built from a trip and a user,
        /// and no parent cost center is passed.
        /// </summary>
        internal OrderDraft InitializeOrderDraft(Order order, CodelistItem orderType, Customer customer, Trip trip, User user, OrderDraftInitializationDataType initializationDataType, int? templateInternalId = null)
        {
            return InitializeOrderDraft(order, orderType, customer, initializationDataType, templateInternalId, () => new OrderDraft(customer, order.SalesTeam, orderType, trip, user),null);
        }

        internal OrderDraft CustomInitializeOrderDraft(FinalOrder finalOrder, CodelistItem orderType, Customer customer, User user, CustomOrderDraftInitializationOption customOrderDraftInitializationOption)
        {
            // The id is reserved before the script runs and is later used to pick the draft out of
            // the reloaded collection. The script itself receives only the device id and the
            // order-type id.
            var idGenerator = new DatabaseIdGenerator(user.Device);
            int newOrdTid = idGenerator.GetNextTabId(DatabaseTable.OrderInternalId);

            finalOrder.OrderConfigurationRepository.Value.ExecuteCustomSqlScript(
                customOrderDraftInitializationOption.SqlScript,
                    new DbIntParameter("@DeviceId", user.Device.DeviceInternalId),
                    new DbIntParameter("@OrderTypeInternalId", orderType.CodelistItemInternalId));

            // The drafts are reloaded after the script so that the collection includes the rows it
            // wrote.
            var orderDraftCollection = customer.GetOrderDrafts(user);
            orderDraftCollection.LoadItems();
            return orderDraftCollection.GetOrderDraft(newOrdTid);
        }

        /// <summary>
        /// Runs on both paths and sets the in-memory totals from the source order. Gross weight,
        /// net weight and the number of eaches are not among the columns the SQL copies.
        /// </summary>
        private static void CopyTotals(Order order, OrderDraft orderDraft)
        {
            orderDraft.GrossWeight = order.GrossWeight;
            orderDraft.NettoWeight = order.NettoWeight;
            orderDraft.TotalVolume = order.TotalVolume;
            orderDraft.TotalValue = order.TotalValue;
            orderDraft.TotalValueWithoutVAT = order.TotalValueWithoutVAT;
            orderDraft.TotalValueWithoutDiscountsAndVAT = order.TotalValueWithoutDiscountsAndVAT;
            orderDraft.TotalNumberOfEaches = order.TotalNumberOfEaches;
        }

        private OrderDraft InitializeOrderDraft(Order order, CodelistItem orderType, Customer customer, OrderDraftInitializationDataType initializationDataType, int? templateInternalId, Func<OrderDraft> createOrderDraftFunc, CodelistItem parentCostCenter = null)
        {
            // A saved id is required: the SQL filters on it, and ExecuteAfterInitialization
            // receives it.
            if (!order.OrderInternalId.HasValue)
            {
                throw new InvalidOperationException();
            }
            int originalOrderInternalId = order.OrderInternalId.Value;

            OrderDraft orderDraft;

            // Only All and AllWithoutDiscounts copy the stored header through SQL. Every other
            // type builds the draft with the factory and then calls FillTemporaryOrder.
            if (initializationDataType == OrderDraftInitializationDataType.All || initializationDataType == OrderDraftInitializationDataType.AllWithoutDiscounts)
            {
                // The GUID string becomes the new row's OrderInternalId, and the draft is later
                // constructed from that same value.
                string newOrderGuid = System.Guid.NewGuid().ToString();
                // When a template is given, the delivery date, delivery remark, identifier and PO
                // number are inserted as null instead of being copied. For example, with
                // templateInternalId = 5, %ORDER_DELIVERYDATE% becomes null, while with no
                // template it becomes Order_tab.ORD_DELIVERYDATE.
                string newOrderQuery = InitOrderStatement.Replace("%ORDER_DELIVERYDATE%", templateInternalId == null ? "Order_tab.ORD_DELIVERYDATE" : "null");
                newOrderQuery = newOrderQuery.Replace("%ORDER_DELIVERY%", templateInternalId == null ? "Order_tab.ORD_DELIVERY" : "null");
                newOrderQuery = newOrderQuery.Replace("%ORDER_IDENTIFIER%", templateInternalId == null ? "Order_tabExt.ORDE_Identifier" : "null");
                newOrderQuery = newOrderQuery.Replace("%ORDER_CUSID%", templateInternalId == null ? "Order_tabExt.ORDE_PONumber" : "null");
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    newOrderQuery,
                    true,
                    new DbStringParameter("newOrdTid", newOrderGuid, true),
                    new DbIntParameter("orderType", orderType == null ? null : (int?)orderType.CodelistItemInternalId),
                    new DbStringParameter("draftStatus", OrderDraft.StatusIdentifier, true),
                    new DbIntParameter("templateOrdTid", templateInternalId),
                    new DbIntParameter("customerId", customer.CustomerInternalId),
                    new DbIntParameter("originalOrderInternalId", originalOrderInternalId));

                // The draft wraps the row just inserted under the GUID. ParentCostCenter ends up
                // as the order's value, replacing the one given to the constructor.
                orderDraft = new OrderDraft(newOrderGuid, null, false,parentCostCenter);
                orderDraft.CostCenter = order.CostCenter;
                orderDraft.ParentCostCenter = order.ParentCostCenter;
            }
            else
            {
                orderDraft = createOrderDraftFunc();
                orderDraft.FillTemporaryOrder();
            }

            CopyTotals(order, orderDraft);

            // This receives the original order's id, not the draft's.
            orderDraft.ExecuteAfterInitialization(order.OrderInternalId.Value, initializationDataType);

            // This runs last, so the repository sees the draft after its totals and
            // post-initialization changes are already applied.
            order.OrderTemporaryRepository.Value.UpdateInitializationFields(orderDraft, initializationDataType);

            return orderDraft;
        }

    }
}
