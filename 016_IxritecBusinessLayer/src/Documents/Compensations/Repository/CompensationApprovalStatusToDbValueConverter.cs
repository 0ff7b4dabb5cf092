/*
 * Maps compensation approval statuses to the strings stored in the database and back, using one
 * static dictionary for both directions. Status to string is a direct key lookup; string to status
 * scans the entries for a matching value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationApprovalStatusToDbValueConverter
	{
        #region Private constants

        private const string NotDetermined = "New";
        private const string WaitingForApproval = "WaitingForApproval";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
        private const string NotApplicable = "NotApplicable";

        #endregion

        #region Private data members

        /// <summary>
        /// NotDetermined is stored as "New", so the database text differs from the enum name there;
        /// the other four entries store their own names.
        /// </summary>
        private static readonly Dictionary<CompensationApprovalStatus, string> Items = new Dictionary<CompensationApprovalStatus,string>()
                                                                                        {
                                                                                            {CompensationApprovalStatus.NotDetermined, "New"},
                                                                                            {CompensationApprovalStatus.WaitingForApproval, "WaitingForApproval"},
                                                                                            {CompensationApprovalStatus.Approved, "Approved"},
                                                                                            {CompensationApprovalStatus.Rejected, "Rejected"},
                                                                                            {CompensationApprovalStatus.NotApplicable, "NotApplicable"}
                                                                                        };

        #endregion

		internal string Convert(CompensationApprovalStatus status)
		{
			// The indexer throws KeyNotFoundException for a status that has no entry.
			return Items[status];
		}

		internal CompensationApprovalStatus Convert(string status)
		{
			// Case is ignored, so "approved" yields Approved; First throws
			// InvalidOperationException when no value matches, including for null input.
			return (Items.First(x => String.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0)).Key;
        }
    }
}
