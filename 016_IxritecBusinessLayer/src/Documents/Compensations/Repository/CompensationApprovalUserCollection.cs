/*
 * Lists the users assigned to approve one order's compensation, as a business-object collection
 * keyed by user id. The constructor passes the base class the selected user id column, a join of
 * approval items, user assignments and users, and a filter on the order id and the object type
 * "Compensation". Items are sorted by last name, then first name. Load builds each item from its
 * user id and the stored order id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    public class CompensationApprovalUserCollection : BusinessObjectCollection<int, ApprovalUser>
    {
        #region Private constants and data members

        private readonly int _orderInternalId;

        private const string DataSourceStatement =
        "\r\n      ApprovalItem\r\n         join ApprovalItemUserAssignment\r\n           on ApprovalItemUserAssignment.AI_ID = ApprovalItem.AI_ID\r\n         join User_tab\r\n           on User_tab.USR_ID = ApprovalItemUserAssignment.USR_ID";

        /// <summary>
        /// Begins with AND, so it attaches to a preceding condition; its two parameter names match
        /// the DbParameters passed in the constructor.
        /// </summary>
        private const string OnlyApprovalItemForSelectedOrderStatemet =
        " AND\r\n         ApprovalItem.ORD_TID = @orderInternalID AND\r\n         ApprovalItem.AI_ObjectType = @compensationOrderIntType";

        #endregion

        internal CompensationApprovalUserCollection(int orderId) :
            base("ApprovalItemUserAssignment.USR_ID as userId",
                 DataSourceStatement,
                 OnlyApprovalItemForSelectedOrderStatemet,
                 new DbIntParameter("orderInternalID", orderId),
                 new DbStringParameter("compensationOrderIntType", "Compensation", true))
        {
            // Kept so that Load can pair each loaded user with this order.
            _orderInternalId = orderId;
            SetItemsOrder(new SortingDescription("User_tab.USR_LastName", SortingDirection.Ascending),
                          new SortingDescription("User_tab.USR_FirstName", SortingDirection.Ascending));
        }

        public ApprovalUser GetApprovalUser(int userInternalId)
        {
            return GetObjectByInternalId(userInternalId);
        }

        public ApprovalUser GetApprovalUserAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}

        /// <summary>
        /// Builds the collection item for one user id; every ApprovalUser created here receives the
        /// order id stored at construction.
        /// </summary>
        protected override ApprovalUser Load(int userInternalId)
        {
            return new ApprovalUser(userInternalId, _orderInternalId);
        }

    }
}
