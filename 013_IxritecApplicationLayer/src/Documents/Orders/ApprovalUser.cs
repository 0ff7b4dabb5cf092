/*
 * User entry in a document approval, adding the business layer's IsPrimary flag to the base user
 * data.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApprovalUser : Users.User
    {
        private readonly BusinessLayer.Documents.ApprovalUser _approvalUser;

        internal ApprovalUser(BusinessLayer.Documents.ApprovalUser approvalUser) : base(approvalUser)
        {
            _approvalUser = approvalUser;
        }

        public bool IsPrimary => _approvalUser.IsPrimary;
    }
}
