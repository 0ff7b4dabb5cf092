/*
 * Translates customer approval statuses to and from their database text, sharing one static table
 * so both directions stay consistent.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Customers
{
    internal class CustomerApprovalStatusToDbValueConverter
    {
        internal string Convert(CustomerApprovalStatus approvalStatus)
        {
            // Throws KeyNotFoundException if the enum value is not one of the five mapped
            // statuses.
            return Items[approvalStatus];
        }

        internal CustomerApprovalStatus Convert(string approvalStatus)
        {
            // Compares ignoring case, so "AWAITING APPROVAL" returns AwaitingApproval; text with
            // no match, including null, makes First throw InvalidOperationException.
            return Items.First(x => string.Compare(approvalStatus, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }

        /// <summary>
        /// Using the const fields declared below is fine here, since constants are inlined at
        /// compile time.
        /// </summary>
        private static readonly Dictionary<CustomerApprovalStatus, string> Items = new Dictionary<CustomerApprovalStatus, string>
        {
            { CustomerApprovalStatus.Draft, Draft },
            { CustomerApprovalStatus.ApprovalNotNeeded, ApprovalNotNeeded },
            { CustomerApprovalStatus.AwaitingApproval, AwaitingApproval },
            { CustomerApprovalStatus.Approved, Approved },
            { CustomerApprovalStatus.Rejected, Rejected }
        };

        private const string Draft = "Draft";
        private const string ApprovalNotNeeded = "Approval not needed";
        private const string AwaitingApproval = "Awaiting approval";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
    }
}
