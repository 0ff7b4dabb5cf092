/*
 * Decides whether a final order may be edited or canceled, and performs the cancellation. Both
 * checks require that the order has no paid items and that the user's configured permission allows
 * editing. They then apply the order type's edit or cancellation rule; the cancellation rule may
 * be a custom SQL statement from configuration. Both finish with a query requiring that the order
 * type has no allowed customer group, or that the group contains the order's customer. Cancelling
 * runs in one database transaction: it removes budget commitment and spending, reverts quota
 * spending, assigns a cancellation number, updates the order row, cancels campaign usage and
 * writes an order log. Only after those steps does it update the in-memory order.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Products.Quota;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
  /// <summary>
  /// Represents the order cancel repository
  /// </summary>
  internal class OrderCancelRepository
  {
    /// <summary>
    /// Marks the order row as canceled and stores the cancellation number, timestamp and optional
    /// activity id. The row is identified by its internal id.
    /// </summary>
    private const string CancelOrderStatement = @"
         update Order_tab 
            set ORD_STATUS = @cancelStatus,
                ORD_STORNOID = @stornoId,
                ORD_LastChange = @currentDateTime,
                APP_ID = @activityId
          where ORD_TID = @originalOrdTid";

    /// <summary>
    /// Finds a row only when the order's linked appointment is in progress or opened; an order
    /// without a matching appointment gives no row.
    /// </summary>
    private const string IsOrderActivityInProgressOrOpenedStatement = @"
         select 1 
           from order_tab
             join Appointment 
               on order_tab.app_id = Appointment.app_id
         where (APP_Status == @inProgressActivityStatus
                  or APP_Status == @openedActivityStatus)   
            and order_tab.ORD_TID = @orderInternalId";

    /// <summary>
    /// Finds a row when the order's type is configured under the order type codelist and one of two
    /// conditions holds: the type has no allowed customer group, or the order's customer belongs to
    /// that group. Both the edit check and the cancel check use it.
    /// </summary>
    private const string IsOrderAvailableForEditStatement = @"
select 1
from Order_tab 
     join DocumentTypeConfiguration as OrderType
          on OrderType.CL_ID = @orderTypeClId
             and OrderType.CL_Key = Order_tab.ORD_Type
where
     Order_tab.ORD_TID = @finalOrderInternalId
     and (OrderType.GRP_IDCus_AllowChange is null 
         or exists (
            select 1 
            from CusGroup
            where CusGroup.GRP_ID = OrderType.GRP_IDCus_AllowChange
                  and CusGroup.CUS_ID = Order_tab.CUS_ID
            )
         )";

    private readonly OrderRepository _orderRepository;

    /// <summary>
    /// The internal order cancel repository constructor
    /// </summary>
    internal OrderCancelRepository()
    {
      _orderRepository = new OrderRepository();
    }

    /// <summary>
    /// Checks if the order can be edited and that it does not contain any paid order item
    /// </summary>
    /// <param name="finalOrder">The final order which is checked</param>
    /// <param name="user">The user performing the action</param>
    /// <returns>
    /// True if the order can be edited, otherwise false
    /// </returns>
    internal bool CanEdit(FinalOrder finalOrder, User user)
    {
      // The checks short-circuit in this order, so the availability query runs only when the order
      // has no paid items and the user permission passes.
      return OrderNotContainsPaidItem(finalOrder) &&
             UserCanEditOrder(finalOrder, user) &&
             OrderIsAvailableForEdit(finalOrder, user);
    }

    /// <summary>
    /// Checks if the order can be canceled and that it does not contain any paid order item
    /// </summary>
    /// <param name="finalOrder">The final order which is checked</param>
    /// <param name="user">The user performing the action</param>
    /// <returns>
    /// True if the order can be canceled, otherwise false
    /// </returns>
    internal bool CanCancel(FinalOrder finalOrder, User user)
    {
      return OrderNotContainsPaidItem(finalOrder) &&
             UserCanEditOrder(finalOrder, user) &&
             OrderIsAvailableForCancel(finalOrder, user);
    }

    /// <summary>
    /// Sets order status to cancelled
    /// </summary>
    /// <param name="finalOrder">The final order to be cancelled</param>
    /// <param name="activity">The activity on which the order is placed</param>
    internal void CancelOrder(FinalOrder finalOrder, CustomerActivity activity)
    {
      // The activity's internal id is written to the order row's APP_ID column.
      CancelOrder(finalOrder, activity.User, activity.GetActivityInternalId());
    }

    /// <summary>
    /// Sets order status to cancelled
    /// </summary>
    /// <param name="finalOrder">The final order to be cancelled</param>
    /// <param name="user">The user performing the action</param>
    internal void CancelOrder(FinalOrder finalOrder, User user)
    {
      // Passes no activity id to the order row's APP_ID column.
      CancelOrder(finalOrder, user, null);
    }

    private bool UserCanEditOrder(FinalOrder finalOrder, User user)
    {
      var userCanEdit = false;

      // Any permission value not listed leaves editing refused. AllUntilCutoff and Anytime both
      // allow every user here; no cutoff time is checked in this method.
      switch (user.Configuration.EditFinalOrderPermission)
      {
        case EditFinalOrderAvailabilityOptions.AllUntilCutoff:
        case EditFinalOrderAvailabilityOptions.Anytime:
          userCanEdit = true;
          break;
        case EditFinalOrderAvailabilityOptions.MyOnlyUntilCutoff:
          userCanEdit = IsMyOrder(finalOrder, user);
          break;
        case EditFinalOrderAvailabilityOptions.MyOnlyUntilSynchronization:
          userCanEdit = IsMyOrder(finalOrder, user) && _orderRepository.IsOrderNotSynchronized(finalOrder);
          break;
      }

      return userCanEdit;
    }

    private bool IsMyOrder(FinalOrder finalOrder, User user)
    {
      // An order with no user is never treated as the current user's own.
      return finalOrder.User != null && finalOrder.User.UserInternalId == user.UserInternalId;
    }

    private bool OrderIsAvailableForEdit(FinalOrder finalOrder, User user)
    {
      var isOrderEditable = false;

      // Without an order type, editing is refused before any configuration or database check.
      if (finalOrder.OrderTypeInternal.Value != null)
      {
        switch (finalOrder.OrderConfigurationRepository.Value.GetOrderEditAvailability())
        {
          case OrderEditAvailability.Anytime:
          case OrderEditAvailability.AllUntilCutoff:
            isOrderEditable = true;
            break;
          case OrderEditAvailability.NotAllowed:
            isOrderEditable = false;
            break;
          case OrderEditAvailability.MyOnlyUntilSynchronization:
            isOrderEditable = IsMyOrder(finalOrder, user) && _orderRepository.IsOrderNotSynchronized(finalOrder);
            break;
          case OrderEditAvailability.MyOnlyUntilCutoff:
            isOrderEditable = IsMyOrder(finalOrder, user);
            break;
        }

        if (isOrderEditable)
        {
          // A permitted edit is still refused when the customer-group query finds no row. A
          // missing internal id is queried as 0.
          using (var dataReader =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(IsOrderAvailableForEditStatement, true,
              new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
              new DbIntParameter("finalOrderInternalId", finalOrder.OrderInternalId ?? 0)))
          {
            isOrderEditable = dataReader != null;
          }
        }
      }

      return isOrderEditable;
    }

    /// <summary>
    /// Holds the cancellation mode, plus the id of the custom rule that is used when the mode is
    /// Custom.
    /// </summary>
    internal struct OrderCancellationAvailabilityParameters
    {
      internal OrderCancellationAvailability CancellationAvailability;
      internal string CustomId;
    }

    private bool OrderIsAvailableForCancel(FinalOrder finalOrder, User user)
    {
      var isOrderCancellable = false;
      var orderCancellationParameters = finalOrder.OrderConfigurationRepository.Value.GetOrderCancellationAvailabilityParameters();

      switch (orderCancellationParameters.CancellationAvailability)
      {
        case OrderCancellationAvailability.Anytime:
          isOrderCancellable = true;
          break;
        case OrderCancellationAvailability.NotAllowed:
          isOrderCancellable = false;
          break;
        case OrderCancellationAvailability.TillSynchronization:
          isOrderCancellable = _orderRepository.IsOrderNotSynchronized(finalOrder);
          break;
        case OrderCancellationAvailability.UntilActivityFinish:
          isOrderCancellable = IsOrderActivityInProgressOrOpened(finalOrder);
          break;
        case OrderCancellationAvailability.Custom:
          isOrderCancellable = ExecuteCustomStatement(finalOrder, orderCancellationParameters);
          break;
        // Unknown modes permit cancellation; editing works the other way and refuses unknown
        // values. The customer-group query below still applies.
        default:
          isOrderCancellable = true;
          break;
      }

      if (isOrderCancellable)
      {
        using (var dataReader =
          DatabaseContext.Current.Database.ExecuteQueryTopOne(IsOrderAvailableForEditStatement, true,
            new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
            new DbIntParameter("finalOrderInternalId", finalOrder.OrderInternalId ?? 0)))
        {
          isOrderCancellable = dataReader != null;
        }
      }

      return isOrderCancellable;
    }

    private bool OrderNotContainsPaidItem(FinalOrder finalOrder)
    {
      var orderItems = new ReadOnlyOrderItemCollection(finalOrder, true);
      var builder = new ReadOnlyOrderItemCollectionFilterBuilder();
      builder.FilterPaidOrderItemsOnly();
      orderItems.LoadItems(builder);
      // Only paid items are loaded, so any count above zero blocks both edit and cancel.
      return orderItems.Count <= 0;
    }

    private bool IsOrderActivityInProgressOrOpened(FinalOrder finalOrder)
    {
      bool result;
      using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
        IsOrderActivityInProgressOrOpenedStatement, true,
        new DbIntParameter("inProgressActivityStatus", (int)ActivityStatus.InProgress),
        new DbIntParameter("openedActivityStatus", (int)ActivityStatus.Opened),
        new DbIntParameter("orderInternalId", finalOrder.OrderInternalId ?? 0)))
      {
        // The result depends only on whether a row exists.
        result = dataReader != null;
      }

      return result;
    }

    private bool ExecuteCustomStatement(FinalOrder finalOrder, OrderCancellationAvailabilityParameters orderCancellationParameters)
    {
      var availableForCancel = false;
      // If no custom rule is found for CustomId, cancellation is refused.
      var customConfigurationParameters = finalOrder.OrderConfigurationRepository.Value.GetCustomOrderCancellationAvailability(orderCancellationParameters.CustomId);

      if (customConfigurationParameters != null)
      {
        using (var dataReader = finalOrder.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(customConfigurationParameters.Value.SqlStatement))
        {
          if (dataReader != null)
          {
            // The configured statement is run, and the named field of its result decides whether
            // the order may be canceled.
            availableForCancel = dataReader.GetBoolValue(customConfigurationParameters.Value.SqlField).Value;
          }
        }
      }

      return availableForCancel;
    }

    private void CancelOrder(FinalOrder finalOrder, User user, int? activityInternalId)
    {
      // All database steps share one transaction, and the in-memory order fields are assigned only
      // at the end of the lambda.
      DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
      {
        //delete commitment
        var budgetCommitmentRepository = new BudgetCommitmentRepository();
        budgetCommitmentRepository.DeleteCommitment(finalOrder);

        //delete budget spending
        var budgetSpendingRepository = new BudgetSpendingRepository();
        budgetSpendingRepository.DeleteBudgetSpending(finalOrder);

        //revert product quota spending
        var productQuotaSpendingRepository = new ProductQuotaSpendingRepository();
        productQuotaSpendingRepository.RevertProductQuotaSpendings(finalOrder.OrderInternalId);

        // Cancellation numbers are generated for the user's device.
        var databaseIdGenerator = new DatabaseIdGenerator(user.Device);
        string stornoId;

        // The cancellation number comes from the order id sequence when the range is Original (the
        // default), and from the separate storno id sequence otherwise.
        if (Configuration.OrderCancellationRange == CancellationRange.Original)
        {
          stornoId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.OrderId);
        }
        else
        {
          stornoId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.OrderStornoId);
        }

        var statusConverter = new OrderStatusToDbValueConverter();
        // One timestamp feeds both the row and the in-memory CancelledDate and LastChanged, so
        // they match exactly.
        var cancellationTime = CurrentDateTime.Instance.Get();

        DatabaseContext.Current.Database.ExecuteNonQuery(CancelOrderStatement, true,
          new DbStringParameter("cancelStatus", statusConverter.Convert(OrderStatus.Cancelled), true),
          new DbStringParameter("stornoId", stornoId, true),
          new DbDateTimeParameter("currentDateTime", cancellationTime),
          new DbIntParameter("activityId", activityInternalId),
          new DbIntParameter("originalOrdTid", finalOrder.OrderInternalId));

        finalOrder.CampaignOrderRepository.CancelUsageCampaign();

        // The log entry uses 0 when the order has no internal id.
        _orderRepository.InsertOrderLog(finalOrder.OrderInternalId ?? 0, finalOrder.Signature,
          OrderStatus.Cancelled, finalOrder.CancellationReason);

        // These fields change only after every database statement above returned without throwing.
        finalOrder.Status = OrderStatus.Cancelled;
        finalOrder.CancelledDate = cancellationTime;
        finalOrder.CancelationNumber = stornoId;
        finalOrder.LastChanged = cancellationTime;
      });
    }
  }
}
