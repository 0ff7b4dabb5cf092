/*
 * Loads one security role row by its internal id and exposes its columns as properties. The role's
 * security and module permission collections are built lazily from the role itself. The
 * constructor runs the query at once and throws RecordNotFoundException when no row is returned,
 * so a constructed instance reflects a row that existed at load time. Neither collection is
 * created until its property is first read.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using DbWrappers = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class SecurityRole
    {
        /// <summary>
        /// The column aliases must match the names read in FillFieldsFromDataReader. Renaming one
        /// side without the other breaks the read.
        /// </summary>
        private const string SecurityRoleStatement = @"
         select SecurityRole.SR_ID as SecurityRoleInternalId,
                SecurityRole.SR_Name as Name,
                SecurityRole.SR_Description as Description,
                SecurityRole.SR_SystemRole as IsSystemRole,
                SecurityRole.SR_SeqNo as SequenceNumber
         from SecurityRole 
         where SecurityRole.SR_ID = @srId";

        private readonly Lazy<SecurityPermissionCollection> _securityPermissions;

        private readonly Lazy<ModulePermissionCollection> _modulePermissions;

        internal SecurityRole(int securityRoleInternalId)
        {
            using (var securityRoleRow =
                DatabaseContext.Current.Database.ExecuteQueryTopOne(SecurityRoleStatement, true,
                    new DbWrappers.DbIntParameter("srId", securityRoleInternalId)))
            {
                if (securityRoleRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(securityRoleRow);
            }   
            // The lazies are created only after the row has been loaded, and they capture this, so
            // each collection receives a filled role. Lazy's default mode builds each collection
            // at most once, even under concurrent first access.
            _securityPermissions =
                new Lazy<SecurityPermissionCollection>(
                    () => new SecurityPermissionCollection(this));
            _modulePermissions = new Lazy<ModulePermissionCollection>(() => new ModulePermissionCollection(this));
        }

        public int SecurityRoleInternalId { get; internal set; }

        public string Name { get; internal set; }

        public string Description { get; internal set; }

        public bool IsSystemRole { get; internal set; }

        public int SequenceNumber { get; internal set; }

        public SecurityPermissionCollection SecurityPermissions
        {
            get { return _securityPermissions.Value; }
        }

        public ModulePermissionCollection ModulePermissions
        {
            get { return _modulePermissions.Value; }
        }

        private void FillFieldsFromDataReader(DbWrappers.DbDataReaderRow dataReaderRow)
        {
            // A NULL id or sequence number becomes 0 through GetValueOrDefault.
            SecurityRoleInternalId = dataReaderRow.GetIntValue("SecurityRoleInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Description = dataReaderRow.GetStringValue("Description", true);
            // Value is read directly, without the default applied to the int columns.
            IsSystemRole = dataReaderRow.GetBoolValue("IsSystemRole").Value;
            SequenceNumber = dataReaderRow.GetIntValue("SequenceNumber").GetValueOrDefault();
        }
    }
}
