/*
 * Lists the module permissions of one security role, keyed by the stored object id string. The
 * base class receives the key column, the table, and a condition that limits rows to this role's
 * id. The constructor then adds a default condition that keeps only the module object ids, each
 * bound as a parameter whose text comes from the id converter. Lookups by enum turn the enum into
 * that same stored string before calling the base. Load builds a ModulePermission for a key, and
 * that object runs its own query for its row.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class ModulePermissionCollection : BusinessObjectCollection<string, ModulePermission>
    {
        private const string OnlyRoleManagementStatement = @"
         and SecurityRolePermission.SR_ID = @srId";

        private const string OnlySupportedModulePermissionCondition = @"
         and SecurityRolePermission.SRP_ObjectID in ( 
          @Orders,
          @Compensation,
          @BookingSheets,
          @Planograms,
          @Locations,
          @Monitorings,
          @ReceivablesPayments,
          @Payments,
          @PosMaterials,
          @Inventory,
          @Budgets,
          @Journeys,
          @Targets,
          @Expenses,
          @SalesFolder,
          @Statistics,
          @Campaigns,
          @Contracts,
          @ServiceRequest,
          @Gamification,
          @Absences
      )";

        private readonly SecurityRole _securityRole;
        /// <summary>
        /// The constructor's filter and GetModulePermission share this converter, so the
        /// enum-to-text mapping is the same for filtering and for lookup.
        /// </summary>
        private readonly ModulePermissionIdToDbValueConverter _modulePermissionIdToDbValueConverter;

        internal ModulePermissionCollection(SecurityRole securityRole)
            : base("SRP_ObjectID", "SecurityRolePermission", OnlyRoleManagementStatement,
                new DbIntParameter("srId", securityRole.SecurityRoleInternalId))
        {
            _securityRole = securityRole;
            _modulePermissionIdToDbValueConverter = new ModulePermissionIdToDbValueConverter();

            // Only these 21 object ids pass the filter, so rows of the role for any other
            // SRP_ObjectID never appear in this collection.
            AddDefaultCondition(OnlySupportedModulePermissionCondition, 
                new DbStringParameter("Orders", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Orders), true),
                new DbStringParameter("Compensation", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Compensations), true),
                new DbStringParameter("BookingSheets", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.BookingSheets), true),
                new DbStringParameter("Planograms", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Planograms), true),
                new DbStringParameter("Locations", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Locations), true),
                new DbStringParameter("Monitorings", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Monitorings), true),
                new DbStringParameter("ReceivablesPayments", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.ReceivablesPayments), true),
                new DbStringParameter("Payments", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Payments), true),
                new DbStringParameter("PosMaterials", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.PosMaterials), true),
                new DbStringParameter("Inventory", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Inventory), true),
                new DbStringParameter("Budgets", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Budgets), true),
                new DbStringParameter("Journeys", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Journeys), true),
                new DbStringParameter("Targets", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Targets), true),
                new DbStringParameter("Expenses", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Expenses), true),
                new DbStringParameter("SalesFolder", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.SalesFolder), true),
                new DbStringParameter("Statistics", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Statistics), true),
                new DbStringParameter("Campaigns", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Campaigns), true),
                new DbStringParameter("Contracts", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Contracts), true),
                new DbStringParameter("ServiceRequest", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.ServiceRequest), true),
                new DbStringParameter("Gamification", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Gamification), true),
                new DbStringParameter("Absences", _modulePermissionIdToDbValueConverter.Convert(ModulePermissionId.Absences), true)
            );
        }

        public ModulePermission GetModulePermission(ModulePermissionId modulePermissionId)
        {
            // The enum is turned into its stored text, for example Orders into "FE Order -
            // Access", and that string is the key given to the base lookup.
            return GetObjectByInternalId(_modulePermissionIdToDbValueConverter.Convert(modulePermissionId));
        }

        public ModulePermission GetModulePermissionAtIndex(int index)
        {
            // Index handling, including out-of-range values, is whatever the base GetObjectAtIndex
            // does.
            return GetObjectAtIndex(index);
        }

        protected override ModulePermission Load(string primaryKey)
        {
            // The key is paired with the role's internal id, so the query reads this role's row
            // for that object. If the row is gone, the ModulePermission constructor throws
            // RecordNotFoundException.
            return new ModulePermission(_securityRole.SecurityRoleInternalId, primaryKey);
        }
    }
}
