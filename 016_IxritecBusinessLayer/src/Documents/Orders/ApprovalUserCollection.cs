namespace Ixritec.BusinessLayer.Documents.Orders
{
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   /// <summary>
   /// <para>
   /// Holds a <see cref="ApprovalUser"/> collection.
   /// </para>
   /// </summary>
   public class ApprovalUserCollection : BusinessObjectCollection<int, ApprovalUser>
   {
      /// <summary>
      /// <para>
      /// The data source used to get a list of approval user identifiers.
      /// </para>
      /// </summary>
      private const string DataSourceStatement =
      @"
      ApprovalItem
         join ApprovalItemUserAssignment
           on ApprovalItemUserAssignment.AI_ID = ApprovalItem.AI_ID
         join User_tab
           on User_tab.USR_ID = ApprovalItemUserAssignment.USR_ID";

      /// <summary>
      /// Appended to the base filter; it limits approval items to this order and to the object type
      /// "Order".
      /// </summary>
      private const string OnlyApprovalItemForSelectedOrderStatemet =
      @" AND
         ApprovalItem.ORD_TID = @orderInternalID AND
         ApprovalItem.AI_ObjectType = @orderIntType ";

      private readonly int _orderInternalId;

      /// <summary>
      /// Users are listed by last name, then first name.
      /// </summary>
      internal ApprovalUserCollection(int orderId)
         : base(@"ApprovalItemUserAssignment.USR_ID as userId",
                DataSourceStatement,
                OnlyApprovalItemForSelectedOrderStatemet,
                new DbIntParameter("orderInternalID", orderId),
                new DbStringParameter("orderIntType", "Order"))
      {
         _orderInternalId = orderId;
         SetItemsOrder(new SortingDescription("User_tab.USR_LastName"),
                       new SortingDescription("User_tab.USR_FirstName"));
      }

      /// <summary>
      /// <para>
      /// Returns an approval user item with the provided internal identifier.
      /// </para>
      /// </summary>
      /// <param name="userInternalId">Internal identifier of the requested user item.</param>
      /// <returns>User item data.</returns>
      public ApprovalUser GetApprovalUser(int userInternalId)
      {
         return GetObjectByInternalId(userInternalId);
      }

      /// <summary>
      /// <para>
      /// Returns an applied approval user item at the index provided.
      /// </para>
      /// </summary>
      /// <param name="index">item index.</param>
      /// <returns>User item data.</returns>
      public ApprovalUser GetApprovalUserAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Each user is built with the order id, so its data is scoped to this order's approval
      /// items.
      /// </summary>
      protected override ApprovalUser Load(int userInternalId)
      {
         return new ApprovalUser(userInternalId, _orderInternalId);
      }
   }
}
