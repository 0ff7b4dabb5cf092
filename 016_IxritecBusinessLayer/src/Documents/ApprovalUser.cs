/*
 * Loads whether a user is the primary approver on a given order, on top of the user data that the
 * base User class loads. The constructor runs a parameterized query on the approval item
 * assignments for the user and order. It throws when no row comes back and otherwise copies the
 * primary-assignment flag into IsPrimary. The flag is read only once, at construction.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents
{
    /// <summary>
    ///  Represents a approval user business object
    /// </summary>
    public class ApprovalUser : User
    {
        /// <summary>
        /// The WHERE filter on ApprovalItem.ORD_TID drops assignments that have no matching
        /// approval item, so only the user's assignments on items of this order can match.
        /// </summary>
        private const string IsPrimaryStatement = @"
         select ApprovalItemUserAssignment.AIUA_PrimaryAssignment as IsPrimary
           from ApprovalItemUserAssignment           
           left outer join ApprovalItem           
                        on ApprovalItem.AI_ID = ApprovalItemUserAssignment.AI_ID                        
                        
          where ApprovalItemUserAssignment.USR_ID = @usrId
            and ApprovalItem.ORD_TID = @orderId";
        internal ApprovalUser(int userInternalId, int orderInternalId) : base(userInternalId)
        {
            // The base constructor has already run for userInternalId before this query executes.
            using (DbDataReaderRow dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsPrimaryStatement, true
                                                                      , new DbIntParameter("usrId", userInternalId)
                                                                      , new DbIntParameter("orderId", orderInternalId)))
            {
                // A null row means the user has no assignment on any approval item of this order.
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReader);
            }
        }

        /// <summary>
        /// Trueif approval user is primary; otherwise false
        /// </summary>
        public bool IsPrimary { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // The flag comes from the IsPrimary column alias of IsPrimaryStatement, so renaming
            // the alias in the SQL breaks this read.
            IsPrimary = readerRow.GetBoolValue("IsPrimary").Value;
        }
    }
}
