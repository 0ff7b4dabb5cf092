/*
 * Loads one permission of a security role from a SecurityRolePermission row and converts its
 * object id and access level text into the SecurityPermission enums. The constructor queries a
 * single row by role id and object id, throws RecordNotFoundException if none exists, and
 * otherwise fills the read-only properties through the two security converters.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class SecurityPermission
    {
        private const string SecurityPermissionStatement = @"
         select SecurityRolePermission.SRP_ObjectID as Id,
                SecurityRolePermission.SRP_AccessLevel as AccessLevel
         from SecurityRolePermission 
         where SecurityRolePermission.SR_ID = @srId
           and SecurityRolePermission.SRP_ObjectID = @objectId";

        internal SecurityPermission(int securityRoleInternalId, string securityPermissionObjectId)
        {
            // The row is read inside the using block because the reader is disposed at its end, so
            // filling the fields cannot be moved after it.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SecurityPermissionStatement, true,
                    new DbIntParameter("srId", securityRoleInternalId),
                    new DbStringParameter("objectId", securityPermissionObjectId, true)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public SecurityPermissionId Id { get; private set; }

        public SecurityPermissionAccessLevel AccessLevel { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            SecurityPermissionIdToDbValueConverter securityPermissionIdToDbValueConverter = new SecurityPermissionIdToDbValueConverter();
            // Both conversions happen while the row is still open. An id or access level text that
            // the converters cannot map makes the constructor fail, so no half-filled object is
            // returned.
            Id = securityPermissionIdToDbValueConverter.Convert(dataReaderRow.GetStringValue("Id", true));

            SecurityPermissionAccessLevelToDbValueConverter securityPermissionAccessLevelToDbValueConverter = new SecurityPermissionAccessLevelToDbValueConverter();
            AccessLevel = securityPermissionAccessLevelToDbValueConverter.Convert(dataReaderRow.GetStringValue("AccessLevel", true));
        }
    }
}
