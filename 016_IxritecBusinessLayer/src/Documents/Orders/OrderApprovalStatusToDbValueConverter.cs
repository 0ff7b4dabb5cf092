/*
 * Maps order approval statuses to the strings stored in the database and back, using one static
 * table for both directions. The NotDetermined status is stored as "New".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using ArgumentException = System.ArgumentException;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal class OrderApprovalStatusToDbValueConverter
    {
        private const string NotDetermined = "New";
        private const string WaitingForApproval = "WaitingForApproval";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
        private const string NotApplicable = "NotApplicable";

        private static readonly Dictionary<OrderApprovalStatus, string> Items = new Dictionary<OrderApprovalStatus, string>()
        {
            {OrderApprovalStatus.NotDetermined, NotDetermined},
            {OrderApprovalStatus.WaitingForApproval, WaitingForApproval},
            {OrderApprovalStatus.Approved, Approved},
            {OrderApprovalStatus.Rejected, Rejected},
            {OrderApprovalStatus.NotApplicable, NotApplicable}
        };

        /// <summary>
        /// A status missing from the table throws KeyNotFoundException.
        /// </summary>
        internal string Convert(OrderApprovalStatus status)
        {
            return Items[status];
        }

        internal OrderApprovalStatus Convert(string status)
        {
            // Matches ordinally and ignores case, so "approved" yields Approved. A null or unknown
            // string matches no entry, and First then throws InvalidOperationException.
            return Items.First(x => string.Compare(status, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
