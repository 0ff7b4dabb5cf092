/*
 * Loads one permission of a security role from a SecurityRolePermission row and turns its stored
 * object id and access level text into typed values. The constructor runs a single-row query
 * filtered by role id and object id, throws RecordNotFoundException when nothing matches, and
 * otherwise fills both read-only properties through the two converters.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class ModulePermission
    {
        private const string SecurityPermissionStatement = @"
         select SecurityRolePermission.SRP_ObjectID as Id,
                SecurityRolePermission.SRP_AccessLevel as AccessLevel
         from SecurityRolePermission 
         where SecurityRolePermission.SR_ID = @srId
           and SecurityRolePermission.SRP_ObjectID = @objectId";

        internal ModulePermission(int roleManagementInternalId, string modulePermissionObjectId)
        {
            // The row reader is disposed when the using block ends, so FillFieldsFromDataReader
            // has to run inside it, before disposal.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SecurityPermissionStatement, true,
                    new DbIntParameter("srId", roleManagementInternalId),
                    new DbStringParameter("objectId", modulePermissionObjectId, true)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public ModulePermissionId Id { get; private set; }

        public ModulePermissionAccessLevel AccessLevel { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            ModulePermissionIdToDbValueConverter modulePermissionIdToDbValueConverter = new ModulePermissionIdToDbValueConverter();
            // The reverse conversion matches the stored text ignoring case, so "fe order - access"
            // still gives Orders. A stored id that the converter does not list makes First throw
            // InvalidOperationException, so the constructor fails instead of leaving a default Id.
            Id = modulePermissionIdToDbValueConverter.Convert(dataReaderRow.GetStringValue("Id", true));

            ModulePermissionAccessLevelToDbValueConverter modulePermissionAccessLevelToDbValueConverter = new ModulePermissionAccessLevelToDbValueConverter();
            AccessLevel = modulePermissionAccessLevelToDbValueConverter.Convert(dataReaderRow.GetStringValue("AccessLevel", true));
        }
    }
}
