/*
 * Maps approval payment statuses to the strings stored in the database, and back again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Payments {
  internal class ApprovalPaymentStatusToDbValueConverter {
    /// <summary>
    /// NotDetermined is stored as "New", not under its own name.
    /// </summary>
    private const string NotDetermined = "New";
    private const string WaitingForApproval = "WaitingForApproval";
    private const string Approved = "Approved";
    private const string Rejected = "Rejected";
    private const string NotApplicable = "NotApplicable";
    private static readonly Dictionary<ApprovalPaymentStatus, string> Items = new Dictionary<ApprovalPaymentStatus, string>
    {
        {ApprovalPaymentStatus.NotDetermined, NotDetermined},
        {ApprovalPaymentStatus.WaitingForApproval, WaitingForApproval},
        {ApprovalPaymentStatus.Approved, Approved},
        {ApprovalPaymentStatus.Rejected, Rejected},
        {ApprovalPaymentStatus.NotApplicable, NotApplicable}
    };

    internal string Convert(ApprovalPaymentStatus status) {
      // Indexer lookup, so a status missing from Items throws KeyNotFoundException.
      return Items[status];
    }

    internal ApprovalPaymentStatus Convert(string status) {
      // Matching ignores case, so "approved" gives Approved; First throws
      // InvalidOperationException when no stored value matches, and null matches none.
      return Items.First(x => string.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
    }
  }
}
