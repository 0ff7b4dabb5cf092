/*
 * Translates form-answer approval statuses to and from the strings stored in the database. One
 * static dictionary serves both directions, so each status and its stored text stay paired.
 * Reading a status is a key lookup, while turning text back into a status scans the values
 * ignoring case.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Forms
{
    internal class FormAnswerApprovalStatusToDbValueConverter
    {
        /// <summary>
        /// The enum member NotDetermined is stored as "New", not under its own name, so the stored
        /// text cannot be derived from the enum name.
        /// </summary>
        private const string NotDetermined = "New";
        private const string WaitingForApproval = "WaitingForApproval";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
        private const string NotApplicable = "NotApplicable";

        private static readonly Dictionary<FormAnswerApprovalStatus, string> Items = new Dictionary<FormAnswerApprovalStatus, string>
        {
            {FormAnswerApprovalStatus.NotDetermined, NotDetermined},
            {FormAnswerApprovalStatus.WaitingForApproval, WaitingForApproval},
            {FormAnswerApprovalStatus.Approved, Approved},
            {FormAnswerApprovalStatus.Rejected, Rejected},
            {FormAnswerApprovalStatus.NotApplicable, NotApplicable}
        };

        /// <summary>
        /// Throws KeyNotFoundException for a status that has no entry in Items.
        /// </summary>
        internal string Convert(FormAnswerApprovalStatus status)
        {
            return Items[status];
        }

        internal FormAnswerApprovalStatus Convert(string status)
        {
            // Matches ignoring case, so "approved" gives Approved; First throws
            // InvalidOperationException when no value matches, null input included.
            return Items.First(x => string.Compare(status, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
