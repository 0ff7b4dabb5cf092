/*
 * Represents the permissions of one security role, as a string-keyed collection whose rows come
 * from the SecurityRolePermission table. The constructor gives the generic base a column name, a
 * table name, a role filter and its integer parameter. It then adds a second condition that limits
 * SRP_ObjectID to a fixed list of permission codes. One converter instance turns
 * SecurityPermissionId values into those code strings, both for the filter parameters and for
 * lookups by id. Items are reached by permission id or by position, and the Load override builds a
 * SecurityPermission for a key from the role's internal id.
 */
using System;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    /// <summary>
    /// The key type is string because a permission is identified by its SRP_ObjectID value. Lookups
    /// by SecurityPermissionId therefore go through the converter first instead of using the enum
    /// value as the key.
    /// </summary>
    public class SecurityPermissionCollection
        : BusinessObjectCollection<string, SecurityPermission>
    {
        private const string OnlyRoleManagementStatement = @"
         and SecurityRolePermission.SR_ID = @srId";

        /// <summary>
        /// Condition on SRP_ObjectID that works alongside the role filter: a permission code stored
        /// for the role but not named in this list does not satisfy the clause. The placeholders
        /// are only names here; their values are the converter's strings bound in the
        /// AddDefaultCondition call. When a permission is added, extend both this list and that
        /// parameter list under the same name.
        /// </summary>
        private const string OnlySupportedSecurityPermissionCondition = @"
         and SecurityRolePermission.SRP_ObjectID in ( 
          @CustomerCreate,
          @CustomerChangeId,
          @CustomerChangeName,
          @CustomerChangeName2,
          @CustomerChangeName3,
          @CustomerChangeName4,
          @CustomerChangeFax,
          @CustomerChangeMobilePhone,
          @CustomerChangePhone,
          @CustomerChangeEmail,
          @CustomerChangeAddress,
          @CustomerChangeAddress2,
          @CustomerChangeCity,
          @CustomerChangeZip,
          @CustomerChangeCountry,
          @CustomerChangeState,
          @CustomerChangeDistrict,
          @CustomerChangeWebPage,
          @CustomerChangeEURegCode,
          @CustomerChangeRegCode,
          @CustomerChangeTextiField1,
          @CustomerChangeTextiField2,
          @CustomerChangeDecimalField1,
          @CustomerChangeDecimalField2,
          @CustomerChangeIntegerField1,
          @CustomerChangeIntegerField2,
          @CustomerChangeCodelist1,
          @CustomerChangeCodelist2,
          @CustomerChangeCodelist3,
          @CustomerChangeCodelist4,
          @CustomerChangeCodelist5,
          @CustomerChangeCodelist6,
          @CustomerChangeCodelist7,
          @CustomerChangeCodelist8,
          @CustomerChangeCodelist9,
          @CustomerChangeCodelist10,
          @CustomerChangeCodelist11,
          @CustomerChangeCodelist12,
          @ApproveCustomers,
          @ActivityCalendarPlanning,
          @POSAuditCreate,
          @StoreRatingCalculation,
          @CustomerChangeNote,
          @CustomerChangeToSalesTeamAssignment,
          @CustomerChangeSTNote,
          @CustomerChangeSTVisitFrequency,
          @CustomerChangeSTTextField1,
          @CustomerChangeSTTextField2,
          @CustomerChangeSTDecimalField1,
          @CustomerChangeSTDecimalField2,
          @CustomerChangeSTIntegerField1,
          @CustomerChangeSTIntegerField2,
          @CustomerChangeSTCodelist1,
          @CustomerChangeSTCodelist2,
          @CustomerChangeSTCodelist3,
          @CustomerChangeSTCodelist4,
          @CustomerChangeSTCodelist5,
          @CustomerChangeSTCodelist6,
          @CustomerChangeSTCodelist7,
          @CustomerChangeSTCodelist8,
          @CustomerChangeSTCodelist9,
          @CustomerChangeSTCodelist10,
          @CustomerChangeSTCodelist11,
          @CustomerChangeSTCodelist12,
          @CustomerChangeVatCode,
          @CustomerCreateId,
          @CustomerCreateName2,
          @CustomerCreateName3,
          @CustomerCreateName4,
          @CustomerCreateFax,
          @CustomerCreateMobilePhone,
          @CustomerCreatePhone,
          @CustomerCreateEmail,
          @CustomerCreateAddress,
          @CustomerCreateAddress2,
          @CustomerCreateCity,
          @CustomerCreateZip,
          @CustomerCreateCountry,
          @CustomerCreateState,
          @CustomerCreateDistrict,
          @CustomerCreateWebPage,
          @CustomerCreateEURegCode,
          @CustomerCreateRegCode,
          @CustomerCreateTextiField1,
          @CustomerCreateTextiField2,
          @CustomerCreateDecimalField1,
          @CustomerCreateDecimalField2,
          @CustomerCreateIntegerField1,
          @CustomerCreateIntegerField2,
          @CustomerCreateCodelist1,
          @CustomerCreateCodelist2,
          @CustomerCreateCodelist3,
          @CustomerCreateCodelist4,
          @CustomerCreateCodelist5,
          @CustomerCreateCodelist6,
          @CustomerCreateCodelist7,
          @CustomerCreateCodelist8,
          @CustomerCreateCodelist9,
          @CustomerCreateCodelist10,
          @CustomerCreateCodelist11,
          @CustomerCreateCodelist12,
          @CustomerCreateNote,
          @CustomerCreateSTNote,
          @CustomerCreateSTVisitFrequency,
          @CustomerCreateSTTextField1,
          @CustomerCreateSTTextField2,
          @CustomerCreateSTDecimalField1,
          @CustomerCreateSTDecimalField2,
          @CustomerCreateSTIntegerField1,
          @CustomerCreateSTIntegerField2,
          @CustomerCreateSTCodelist1,
          @CustomerCreateSTCodelist2,
          @CustomerCreateSTCodelist3,
          @CustomerCreateSTCodelist4,
          @CustomerCreateSTCodelist5,
          @CustomerCreateSTCodelist6,
          @CustomerCreateSTCodelist7,
          @CustomerCreateSTCodelist8,
          @CustomerCreateSTCodelist9,
          @CustomerCreateSTCodelist10,
          @CustomerCreateSTCodelist11,
          @CustomerCreateSTCodelist12,
          @CustomerCreateVatCode,
          @CustomerChangeClassification,
          @CustomerCreateClassification)";

        /// <summary>
        /// The owning role, kept so Load can pass its internal id to every SecurityPermission it
        /// creates. This ties each created item to this role and not to whichever role the key
        /// string happens to appear under.
        /// </summary>
        private readonly SecurityRole _securityRole;

        /// <summary>
        /// Single converter shared by the constructor and GetSecurityPermission. The strings bound
        /// into the allow-list and the keys used for lookups therefore come from one mapping.
        /// Readonly and assigned once in the constructor.
        /// </summary>
        private readonly SecurityPermissionIdToDbValueConverter _securityPermissionIdToDbValueConverter;
        /// <summary>
        /// Internal, so only code in this assembly can build one. The base call runs before the
        /// body and reads securityRole.SecurityRoleInternalId, so a null role throws
        /// NullReferenceException before any field here is set. The base gets the SRP_ObjectID
        /// column name, the SecurityRolePermission table name, the SR_ID filter and the srId value.
        /// For a role with internal id 42, srId is bound to 42.
        /// </summary>
        internal SecurityPermissionCollection(SecurityRole securityRole)
            : base("SRP_ObjectID", "SecurityRolePermission", OnlyRoleManagementStatement, new DbIntParameter("srId", securityRole.SecurityRoleInternalId))
        {
            // The base already holds the role id through the srId parameter; this reference is
            // what Load uses when creating items.
            _securityRole = securityRole;

            // Must run before AddDefaultCondition below, because every argument of that call is
            // computed by calling Convert on this field. Moving this line after it would make
            // those calls throw NullReferenceException.
            _securityPermissionIdToDbValueConverter = new SecurityPermissionIdToDbValueConverter();

            // Registers the allow-list clause with its parameters through AddDefaultCondition; the
            // clause begins with "and", so it is written to follow the role filter. Each value is
            // a converter string, e.g. the CustomerCreate parameter carries
            // Convert(SecurityPermissionId.CustomerCreate). The order here differs from the
            // clause: CustomerChangeVatCode follows CustomerChangeNote here but
            // CustomerChangeSTCodelist12 there. Match entries by name when editing. Parameter
            // names follow the clause's spelling, so CustomerChangeTextiField1 converts
            // SecurityPermissionId.CustomerChangeTextField1.
            AddDefaultCondition(OnlySupportedSecurityPermissionCondition,
                              new DbStringParameter("CustomerCreate", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreate), true),
                              new DbStringParameter("CustomerChangeId", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeId), true),
                              new DbStringParameter("CustomerChangeName", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeName), true),
                              new DbStringParameter("CustomerChangeName2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeName2), true),
                              new DbStringParameter("CustomerChangeName3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeName3), true),
                              new DbStringParameter("CustomerChangeName4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeName4), true),
                              new DbStringParameter("CustomerChangeFax", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeFax), true),
                              new DbStringParameter("CustomerChangeMobilePhone", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeMobilePhone), true),
                              new DbStringParameter("CustomerChangePhone", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangePhone), true),
                              new DbStringParameter("CustomerChangeEmail", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeEmail), true),
                              new DbStringParameter("CustomerChangeAddress", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeAddress), true),
                              new DbStringParameter("CustomerChangeAddress2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeAddress2), true),
                              new DbStringParameter("CustomerChangeCity", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCity), true),
                              new DbStringParameter("CustomerChangeZip", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeZip), true),
                              new DbStringParameter("CustomerChangeCountry", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCountry), true),
                              new DbStringParameter("CustomerChangeState", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeState), true),
                              new DbStringParameter("CustomerChangeDistrict", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeDistrict), true),
                              new DbStringParameter("CustomerChangeWebPage", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeWebPage), true),
                              new DbStringParameter("CustomerChangeEURegCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeEURegCode), true),
                              new DbStringParameter("CustomerChangeRegCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeRegCode), true),
                              new DbStringParameter("CustomerChangeTextiField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeTextField1), true),
                              new DbStringParameter("CustomerChangeTextiField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeTextField2), true),
                              new DbStringParameter("CustomerChangeDecimalField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeDecimalField1), true),
                              new DbStringParameter("CustomerChangeDecimalField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeDecimalField2), true),
                              new DbStringParameter("CustomerChangeIntegerField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeIntegerField1), true),
                              new DbStringParameter("CustomerChangeIntegerField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeIntegerField2), true),
                              new DbStringParameter("CustomerChangeCodelist1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist1), true),
                              new DbStringParameter("CustomerChangeCodelist2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist2), true),
                              new DbStringParameter("CustomerChangeCodelist3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist3), true),
                              new DbStringParameter("CustomerChangeCodelist4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist4), true),
                              new DbStringParameter("CustomerChangeCodelist5", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist5), true),
                              new DbStringParameter("CustomerChangeCodelist6", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist6), true),
                              new DbStringParameter("CustomerChangeCodelist7", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist7), true),
                              new DbStringParameter("CustomerChangeCodelist8", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist8), true),
                              new DbStringParameter("CustomerChangeCodelist9", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist9), true),
                              new DbStringParameter("CustomerChangeCodelist10", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist10), true),
                              new DbStringParameter("CustomerChangeCodelist11", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist11), true),
                              new DbStringParameter("CustomerChangeCodelist12", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeCodelist12), true),
                              new DbStringParameter("ApproveCustomers", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.ApproveCustomers), true),
                              new DbStringParameter("ActivityCalendarPlanning", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.ActivityCalendarPlanning), true),
                              new DbStringParameter("StoreRatingCalculation", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.StoreRatingCalculation), true),
                              new DbStringParameter("CustomerChangeNote", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeNote), true),
                              new DbStringParameter("CustomerChangeVatCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeVatCode), true),
                              new DbStringParameter("CustomerChangeToSalesTeamAssignment", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeToSalesTeamAssignment), true),
                              new DbStringParameter("CustomerChangeSTNote", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTNote), true),
                              new DbStringParameter("CustomerChangeSTVisitFrequency", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTVisitFrequency), true),
                              new DbStringParameter("CustomerChangeSTTextField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTTextField1), true),
                              new DbStringParameter("CustomerChangeSTTextField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTTextField2), true),
                              new DbStringParameter("CustomerChangeSTDecimalField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTDecimalField1), true),
                              new DbStringParameter("CustomerChangeSTDecimalField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTDecimalField2), true),
                              new DbStringParameter("CustomerChangeSTIntegerField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTIntegerField1), true),
                              new DbStringParameter("CustomerChangeSTIntegerField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTIntegerField2), true),
                              new DbStringParameter("CustomerChangeSTCodelist1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist1), true),
                              new DbStringParameter("CustomerChangeSTCodelist2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist2), true),
                              new DbStringParameter("CustomerChangeSTCodelist3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist3), true),
                              new DbStringParameter("CustomerChangeSTCodelist4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist4), true),
                              new DbStringParameter("CustomerChangeSTCodelist5", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist5), true),
                              new DbStringParameter("CustomerChangeSTCodelist6", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist6), true),
                              new DbStringParameter("CustomerChangeSTCodelist7", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist7), true),
                              new DbStringParameter("CustomerChangeSTCodelist8", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist8), true),
                              new DbStringParameter("CustomerChangeSTCodelist9", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist9), true),
                              new DbStringParameter("CustomerChangeSTCodelist10", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist10), true),
                              new DbStringParameter("CustomerChangeSTCodelist11", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist11), true),
                              new DbStringParameter("CustomerChangeSTCodelist12", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeSTCodelist12), true),

                              new DbStringParameter("CustomerCreateId", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateId), true),
                              new DbStringParameter("CustomerCreateName2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateName2), true),
                              new DbStringParameter("CustomerCreateName3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateName3), true),
                              new DbStringParameter("CustomerCreateName4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateName4), true),
                              new DbStringParameter("CustomerCreateFax", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateFax), true),
                              new DbStringParameter("CustomerCreateMobilePhone", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateMobilePhone), true),
                              new DbStringParameter("CustomerCreatePhone", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreatePhone), true),
                              new DbStringParameter("CustomerCreateEmail", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateEmail), true),
                              new DbStringParameter("CustomerCreateAddress", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateAddress), true),
                              new DbStringParameter("CustomerCreateAddress2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateAddress2), true),
                              new DbStringParameter("CustomerCreateCity", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCity), true),
                              new DbStringParameter("CustomerCreateZip", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateZip), true),
                              new DbStringParameter("CustomerCreateCountry", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCountry), true),
                              new DbStringParameter("CustomerCreateState", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateState), true),
                              new DbStringParameter("CustomerCreateDistrict", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateDistrict), true),
                              new DbStringParameter("CustomerCreateWebPage", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateWebPage), true),
                              new DbStringParameter("CustomerCreateEURegCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateEURegCode), true),
                              new DbStringParameter("CustomerCreateRegCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateRegCode), true),
                              new DbStringParameter("CustomerCreateTextiField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateTextField1), true),
                              new DbStringParameter("CustomerCreateTextiField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateTextField2), true),
                              new DbStringParameter("CustomerCreateDecimalField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateDecimalField1), true),
                              new DbStringParameter("CustomerCreateDecimalField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateDecimalField2), true),
                              new DbStringParameter("CustomerCreateIntegerField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateIntegerField1), true),
                              new DbStringParameter("CustomerCreateIntegerField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateIntegerField2), true),
                              new DbStringParameter("CustomerCreateCodelist1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist1), true),
                              new DbStringParameter("CustomerCreateCodelist2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist2), true),
                              new DbStringParameter("CustomerCreateCodelist3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist3), true),
                              new DbStringParameter("CustomerCreateCodelist4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist4), true),
                              new DbStringParameter("CustomerCreateCodelist5", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist5), true),
                              new DbStringParameter("CustomerCreateCodelist6", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist6), true),
                              new DbStringParameter("CustomerCreateCodelist7", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist7), true),
                              new DbStringParameter("CustomerCreateCodelist8", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist8), true),
                              new DbStringParameter("CustomerCreateCodelist9", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist9), true),
                              new DbStringParameter("CustomerCreateCodelist10", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist10), true),
                              new DbStringParameter("CustomerCreateCodelist11", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist11), true),
                              new DbStringParameter("CustomerCreateCodelist12", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateCodelist12), true),
                              new DbStringParameter("CustomerCreateNote", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateNote), true),
                              new DbStringParameter("CustomerCreateVatCode", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateVatCode), true),
                              new DbStringParameter("CustomerCreateSTNote", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTNote), true),
                              new DbStringParameter("CustomerCreateSTVisitFrequency", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTVisitFrequency), true),
                              new DbStringParameter("CustomerCreateSTTextField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTTextField1), true),
                              new DbStringParameter("CustomerCreateSTTextField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTTextField2), true),
                              new DbStringParameter("CustomerCreateSTDecimalField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTDecimalField1), true),
                              new DbStringParameter("CustomerCreateSTDecimalField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTDecimalField2), true),
                              new DbStringParameter("CustomerCreateSTIntegerField1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTIntegerField1), true),
                              new DbStringParameter("CustomerCreateSTIntegerField2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTIntegerField2), true),
                              new DbStringParameter("CustomerCreateSTCodelist1", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist1), true),
                              new DbStringParameter("CustomerCreateSTCodelist2", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist2), true),
                              new DbStringParameter("CustomerCreateSTCodelist3", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist3), true),
                              new DbStringParameter("CustomerCreateSTCodelist4", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist4), true),
                              new DbStringParameter("CustomerCreateSTCodelist5", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist5), true),
                              new DbStringParameter("CustomerCreateSTCodelist6", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist6), true),
                              new DbStringParameter("CustomerCreateSTCodelist7", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist7), true),
                              new DbStringParameter("CustomerCreateSTCodelist8", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist8), true),
                              new DbStringParameter("CustomerCreateSTCodelist9", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist9), true),
                              new DbStringParameter("CustomerCreateSTCodelist10", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist10), true),
                              new DbStringParameter("CustomerCreateSTCodelist11", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist11), true),
                              new DbStringParameter("CustomerCreateSTCodelist12", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateSTCodelist12), true),
                              new DbStringParameter("CustomerChangeClassification", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerChangeClassification), true),
                              new DbStringParameter("CustomerCreateClassification", _securityPermissionIdToDbValueConverter.Convert(SecurityPermissionId.CustomerCreateClassification), true)
                              );
        }

        /// <summary>
        /// Finds one permission of this role by its enum id, by turning the id into the
        /// SRP_ObjectID string and looking that string up in the collection.
        /// </summary>
        public SecurityPermission GetSecurityPermission(SecurityPermissionId securityPermissionId)
        {
            // Uses the same converter instance that produced the filter parameters. For an id in
            // the allow-list, this key equals the string bound to that id's placeholder.
            string primaryKey = _securityPermissionIdToDbValueConverter.Convert(securityPermissionId);
            // Delegates to the base lookup with the converted string. For example,
            // GetSecurityPermission(SecurityPermissionId.ApproveCustomers) searches for
            // Convert(SecurityPermissionId.ApproveCustomers), the same value bound to
            // @ApproveCustomers.
            return GetObjectByInternalId(primaryKey);
        }

        /// <summary>
        /// Positional access, useful for walking the role's permissions without knowing their ids.
        /// </summary>
        public SecurityPermission GetSecurityPermissionAtIndex(int index)
        {
            // The index goes unchanged to GetObjectAtIndex; no range check is done here.
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Builds the SecurityPermission for a key string (an SRP_ObjectID value). It runs no query
        /// of its own, only a constructor call with the role's internal id and the key.
        /// </summary>
        protected override SecurityPermission Load(string primaryKey)
        {
            // The pair (role internal id, key) mirrors the SR_ID and SRP_ObjectID columns the two
            // conditions test. For role 42 and key k, the new object carries 42 and k, matching a
            // row with SR_ID = 42 and SRP_ObjectID = k.
            return new SecurityPermission(_securityRole.SecurityRoleInternalId, primaryKey);
        }
    }
}
