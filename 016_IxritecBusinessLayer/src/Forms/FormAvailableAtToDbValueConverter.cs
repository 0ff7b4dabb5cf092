/*
 * Maps each FormAvailableAt value to the string stored for it in the database and back, through
 * one static dictionary shared by both directions. Form filters bind GetDbIdentifier's strings as
 * SQL parameters against Form.FRM_AvailableAt, so the stored texts must match what the Form table
 * holds. Every enum value used with this class needs an entry here.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Forms
{
    internal class FormAvailableAtToDbValueConverter
    {
        /// <summary>
        /// Each stored text equals the name of its enum member, but the mapping goes through these
        /// constants, so renaming an enum member does not change what is stored.
        /// </summary>
        private const string Visit = "Visit";
        private const string OutsideVisit = "OutsideVisit";        
        private const string DrivenByTask = "DrivenByTask";
        private const string ComplianceSurvey = "ComplianceSurvey";
        private const string Contract = "Contract";
        private const string CusModificationRequest = "CusModificationRequest";
        private const string POSAuditProductMatch = "POSAuditProductMatch";
        private const string POSAuditProductNewFound = "POSAuditProductNewFound";
        private const string POSAuditProductMissing = "POSAuditProductMissing";
        private const string ProductServiceRequest = "ProductServiceRequest";
        private const string StartOfDay = "StartOfDay";
        private const string EndOfDay = "EndOfDay";
        private const string RecommendationFeedback = "RecommendationFeedback";
        private const string Vin = "Vin";
        private const string Delivery = "Delivery";
        private const string TestDrive = "TestDrive";
        private const string Service = "Service";
        private const string Peepho = "Peepho";
        private const string IssueTask = "IssueTask";
        private const string IssueTaskClose = "IssueTaskClose";
        private const string IssueTaskItem = "IssueTaskItem";
        private const string IssueTaskItemClose = "IssueTaskItemClose";
        private const string IssueDeliveryItemPrepared = "IssueDeliveryItemPrepared";

        /// <summary>
        /// The collection initializer calls Add, so a duplicated enum key would throw while the
        /// type initializes, and every later use of the class would fail with
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<FormAvailableAt, string> Items = new Dictionary<FormAvailableAt, string>
        {
            {FormAvailableAt.Visit, Visit},
            {FormAvailableAt.OutsideVisit, OutsideVisit},
            {FormAvailableAt.DrivenByTask, DrivenByTask},
            {FormAvailableAt.ComplianceSurvey, ComplianceSurvey},
            {FormAvailableAt.Contract, Contract},
            {FormAvailableAt.CusModificationRequest, CusModificationRequest},
            {FormAvailableAt.POSAuditProductMatch, POSAuditProductMatch},
            {FormAvailableAt.POSAuditProductNewFound, POSAuditProductNewFound},
            {FormAvailableAt.POSAuditProductMissing, POSAuditProductMissing},
            {FormAvailableAt.ProductServiceRequest, ProductServiceRequest},
            {FormAvailableAt.StartOfDay, StartOfDay},
            {FormAvailableAt.EndOfDay, EndOfDay },
            {FormAvailableAt.RecommendationFeedback, RecommendationFeedback },
            {FormAvailableAt.Vin, Vin},
            {FormAvailableAt.Delivery, Delivery},
            {FormAvailableAt.TestDrive, TestDrive},
            {FormAvailableAt.Service, Service},
            {FormAvailableAt.Peepho, Peepho},
            {FormAvailableAt.IssueTask, IssueTask},
            {FormAvailableAt.IssueTaskClose, IssueTaskClose},
            {FormAvailableAt.IssueTaskItem, IssueTaskItem},
            {FormAvailableAt.IssueTaskItemClose, IssueTaskItemClose},
            {FormAvailableAt.IssueDeliveryItemPrepared, IssueDeliveryItemPrepared}
        };

        /// <summary>
        /// Throws KeyNotFoundException for a value missing from Items.
        /// </summary>
        internal static string GetDbIdentifier(FormAvailableAt type)
        {
            return Items[type];
        }

        /// <summary>
        /// Scans the 23 entries in order, ignoring case, so "visit" gives Visit; unknown text or
        /// null makes First throw InvalidOperationException.
        /// </summary>
        internal static FormAvailableAt Convert(string type)
        {
            return Items.First(x => string.Compare(type, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
