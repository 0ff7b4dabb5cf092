/*
 * Maps each ModulePermissionId to the text stored in SecurityRolePermission.SRP_ObjectID and back,
 * through one static table of 21 pairs. ModulePermissionCollection uses the forward direction to
 * build its filter parameters and its lookup keys. ModulePermission uses the reverse direction to
 * type the id it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Users
{
    internal class ModulePermissionIdToDbValueConverter
    {
        /// <summary>
        /// These texts must equal the stored object ids apart from letter case, because the reverse
        /// lookup ignores only case. Spaces, underscores and the " - Access" suffix all have to
        /// match exactly.
        /// </summary>
        private const string Orders = "FE Order - Access";
        private const string Compensations = "FE Compensation - Access";
        private const string BookingSheets = "FE BookingSheet - Access";
        private const string Planograms = "FE Planogram - Access";
        private const string Locations = "FE Location - Access";
        private const string Monitorings = "FE Monitoring_ShelfAudit - Access";
        private const string ReceivablesPayments = "FE Receivable_Payment_CashBox - Access";
        private const string Payments = "FE OutgoingPayment - Access";
        private const string PosMaterials = "FE TradeAsset - Access";
        private const string Inventory = "FE Inventory - Access";
        private const string Budgets = "FE Budgets - Access";
        private const string Journeys = "FE Journeys - Access";
        private const string Targets = "FE Targets - Access";
        private const string Expenses = "FE Expenses - Access";
        private const string SalesFolder = "FE Sales folder - Access";
        private const string Statistics = "FE Statistics - Access";
        private const string Campaigns = "FE Campaigns - Access";
        private const string Contracts = "FE Contracts - Access";
        private const string ServiceRequest = "FE Service requests - Access";
        private const string Gamification = "FE Gamification - Access";
        private const string Absences = "FE Absence - Access";

        /// <summary>
        /// All 21 texts are different, so each stored id maps back to exactly one enum value.
        /// </summary>
        private static readonly Dictionary<ModulePermissionId, string> Items = new Dictionary<ModulePermissionId, string>()
        {
         { ModulePermissionId.Orders, Orders },
         { ModulePermissionId.Compensations, Compensations },
         { ModulePermissionId.BookingSheets, BookingSheets },
         { ModulePermissionId.Planograms, Planograms },
         { ModulePermissionId.Locations, Locations },
         { ModulePermissionId.Monitorings, Monitorings },
         { ModulePermissionId.ReceivablesPayments, ReceivablesPayments },
         { ModulePermissionId.Payments, Payments },
         { ModulePermissionId.PosMaterials, PosMaterials },
         { ModulePermissionId.Inventory, Inventory },
         { ModulePermissionId.Budgets, Budgets },
         { ModulePermissionId.Journeys, Journeys },
         { ModulePermissionId.Targets, Targets },
         { ModulePermissionId.Expenses, Expenses },
         { ModulePermissionId.SalesFolder, SalesFolder },
         { ModulePermissionId.Statistics, Statistics },
         { ModulePermissionId.Campaigns, Campaigns },
         { ModulePermissionId.Contracts, Contracts },
         { ModulePermissionId.ServiceRequest, ServiceRequest },
         { ModulePermissionId.Gamification, Gamification },
         { ModulePermissionId.Absences, Absences }
     };

        internal string Convert(ModulePermissionId permissionId)
        {
            // An enum value with no entry here throws KeyNotFoundException. Every value the
            // collection's filter uses is present.
            return Items[permissionId];
        }

        internal ModulePermissionId Convert(string permissionId)
        {
            // Each call scans all pairs in turn. A text that matches none of them, or a null,
            // makes First throw InvalidOperationException.
            return Items.First(x => String.Compare(permissionId, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
