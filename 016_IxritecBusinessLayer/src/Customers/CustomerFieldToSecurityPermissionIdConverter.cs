/*
 * Looks up which permission id guards creating or changing each customer field, using two static
 * tables keyed by CustomerField. The change table answers ConvertChangeSecurityPermission and the
 * create table answers ConvertCreateSecurityPermission, and the two methods handle a missing key
 * differently. The instance holds no state, so every instance reads the same shared tables, and
 * calls can come in any order. Every key in the create table also appears in the change table, but
 * Name and SalesTeamAssignment appear only in the change table.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers
{
    /// <summary>
    /// Instances carry no fields of their own and only forward to the static dictionaries, so
    /// creating several instances or keeping one costs nothing extra. A caller needs the change
    /// method for a field it wants to edit and the create method for a field it wants to set on a
    /// new customer.
    /// </summary>
    internal class CustomerFieldToSecurityPermissionIdConverter
    {
        /// <summary>
        /// Each CustomerField maps to the permission id for changing that field. Most entries pair
        /// a field with the id of the matching name, but STClassificationNode maps to
        /// CustomerChangeClassification and SalesTeamAssignment maps to
        /// CustomerChangeToSalesTeamAssignment. The collection initializer calls Add for each pair,
        /// so a repeated key would throw ArgumentException while the type is initialized. That
        /// failure would surface as a TypeInitializationException on first use of the class. A
        /// field left out of this table makes ConvertChangeSecurityPermission throw for it.
        /// </summary>
        private static readonly Dictionary<CustomerField, SecurityPermissionId> ChangeItems =
            new Dictionary<CustomerField, SecurityPermissionId>()
            {
                { CustomerField.Id, SecurityPermissionId.CustomerChangeId },
                { CustomerField.Name, SecurityPermissionId.CustomerChangeName },
                { CustomerField.Name2, SecurityPermissionId.CustomerChangeName2 },
                { CustomerField.Name3, SecurityPermissionId.CustomerChangeName3 },
                { CustomerField.Name4, SecurityPermissionId.CustomerChangeName4 },
                { CustomerField.Fax, SecurityPermissionId.CustomerChangeFax },
                { CustomerField.MobilePhone, SecurityPermissionId.CustomerChangeMobilePhone },
                { CustomerField.Phone, SecurityPermissionId.CustomerChangePhone },
                { CustomerField.Email, SecurityPermissionId.CustomerChangeEmail },
                { CustomerField.Address, SecurityPermissionId.CustomerChangeAddress },
                { CustomerField.Address2, SecurityPermissionId.CustomerChangeAddress2 },
                { CustomerField.City, SecurityPermissionId.CustomerChangeCity },
                { CustomerField.Zip, SecurityPermissionId.CustomerChangeZip },
                { CustomerField.Country, SecurityPermissionId.CustomerChangeCountry },
                { CustomerField.State, SecurityPermissionId.CustomerChangeState },
                { CustomerField.District, SecurityPermissionId.CustomerChangeDistrict },
                { CustomerField.WebPage, SecurityPermissionId.CustomerChangeWebPage },
                { CustomerField.EURegCode, SecurityPermissionId.CustomerChangeEURegCode },
                { CustomerField.RegCode, SecurityPermissionId.CustomerChangeRegCode },
                { CustomerField.TextiField1, SecurityPermissionId.CustomerChangeTextField1 },
                { CustomerField.TextiField2, SecurityPermissionId.CustomerChangeTextField2 },
                { CustomerField.DecimalField1, SecurityPermissionId.CustomerChangeDecimalField1 },
                { CustomerField.DecimalField2, SecurityPermissionId.CustomerChangeDecimalField2 },
                { CustomerField.IntegerField1, SecurityPermissionId.CustomerChangeIntegerField1 },
                { CustomerField.IntegerField2, SecurityPermissionId.CustomerChangeIntegerField2 },
                { CustomerField.Codelist1, SecurityPermissionId.CustomerChangeCodelist1 },
                { CustomerField.Codelist2, SecurityPermissionId.CustomerChangeCodelist2 },
                { CustomerField.Codelist3, SecurityPermissionId.CustomerChangeCodelist3 },
                { CustomerField.Codelist4, SecurityPermissionId.CustomerChangeCodelist4 },
                { CustomerField.Codelist5, SecurityPermissionId.CustomerChangeCodelist5 },
                { CustomerField.Codelist6, SecurityPermissionId.CustomerChangeCodelist6 },
                { CustomerField.Codelist7, SecurityPermissionId.CustomerChangeCodelist7 },
                { CustomerField.Codelist8, SecurityPermissionId.CustomerChangeCodelist8 },
                { CustomerField.Codelist9, SecurityPermissionId.CustomerChangeCodelist9 },
                { CustomerField.Codelist10, SecurityPermissionId.CustomerChangeCodelist10 },
                { CustomerField.Codelist11, SecurityPermissionId.CustomerChangeCodelist11 },
                { CustomerField.Codelist12, SecurityPermissionId.CustomerChangeCodelist12 },
                { CustomerField.Note, SecurityPermissionId.CustomerChangeNote },
                { CustomerField.VatCode, SecurityPermissionId.CustomerChangeVatCode },
                { CustomerField.SalesTeamAssignment, SecurityPermissionId.CustomerChangeToSalesTeamAssignment },
                { CustomerField.STNote, SecurityPermissionId.CustomerChangeSTNote },
                { CustomerField.STVisitFrequency, SecurityPermissionId.CustomerChangeSTVisitFrequency },
                { CustomerField.STTextField1, SecurityPermissionId.CustomerChangeSTTextField1 },
                { CustomerField.STTextField2, SecurityPermissionId.CustomerChangeSTTextField2 },
                { CustomerField.STDecimalField1, SecurityPermissionId.CustomerChangeSTDecimalField1 },
                { CustomerField.STDecimalField2, SecurityPermissionId.CustomerChangeSTDecimalField2 },
                { CustomerField.STIntegerField1, SecurityPermissionId.CustomerChangeSTIntegerField1 },
                { CustomerField.STIntegerField2, SecurityPermissionId.CustomerChangeSTIntegerField2 },
                { CustomerField.STCodelist1, SecurityPermissionId.CustomerChangeSTCodelist1 },
                { CustomerField.STCodelist2, SecurityPermissionId.CustomerChangeSTCodelist2 },
                { CustomerField.STCodelist3, SecurityPermissionId.CustomerChangeSTCodelist3 },
                { CustomerField.STCodelist4, SecurityPermissionId.CustomerChangeSTCodelist4 },
                { CustomerField.STCodelist5, SecurityPermissionId.CustomerChangeSTCodelist5 },
                { CustomerField.STCodelist6, SecurityPermissionId.CustomerChangeSTCodelist6 },
                { CustomerField.STCodelist7, SecurityPermissionId.CustomerChangeSTCodelist7 },
                { CustomerField.STCodelist8, SecurityPermissionId.CustomerChangeSTCodelist8 },
                { CustomerField.STCodelist9, SecurityPermissionId.CustomerChangeSTCodelist9 },
                { CustomerField.STCodelist10, SecurityPermissionId.CustomerChangeSTCodelist10 },
                { CustomerField.STCodelist11, SecurityPermissionId.CustomerChangeSTCodelist11 },
                { CustomerField.STCodelist12, SecurityPermissionId.CustomerChangeSTCodelist12 },
                { CustomerField.STClassificationNode, SecurityPermissionId.CustomerChangeClassification }
            };

        /// <summary>
        /// Maps each CustomerField to the permission id for setting it when a customer is created,
        /// built the same way as the change table and with the same duplicate-key rule. Name and
        /// SalesTeamAssignment have no entry here, so ConvertCreateSecurityPermission returns null
        /// for them. For example, Phone yields CustomerCreatePhone, while Name yields null.
        /// STClassificationNode maps to CustomerCreateClassification. Adding a field here changes
        /// that field's result from null to a permission id for every caller.
        /// </summary>
        private static readonly Dictionary<CustomerField, SecurityPermissionId> CreateItems =
            new Dictionary<CustomerField, SecurityPermissionId>()
            {
                { CustomerField.Id, SecurityPermissionId.CustomerCreateId },
                { CustomerField.Name2, SecurityPermissionId.CustomerCreateName2 },
                { CustomerField.Name3, SecurityPermissionId.CustomerCreateName3 },
                { CustomerField.Name4, SecurityPermissionId.CustomerCreateName4 },
                { CustomerField.Fax, SecurityPermissionId.CustomerCreateFax },
                { CustomerField.MobilePhone, SecurityPermissionId.CustomerCreateMobilePhone },
                { CustomerField.Phone, SecurityPermissionId.CustomerCreatePhone },
                { CustomerField.Email, SecurityPermissionId.CustomerCreateEmail },
                { CustomerField.Address, SecurityPermissionId.CustomerCreateAddress },
                { CustomerField.Address2, SecurityPermissionId.CustomerCreateAddress2 },
                { CustomerField.City, SecurityPermissionId.CustomerCreateCity },
                { CustomerField.Zip, SecurityPermissionId.CustomerCreateZip },
                { CustomerField.Country, SecurityPermissionId.CustomerCreateCountry },
                { CustomerField.State, SecurityPermissionId.CustomerCreateState },
                { CustomerField.District, SecurityPermissionId.CustomerCreateDistrict },
                { CustomerField.WebPage, SecurityPermissionId.CustomerCreateWebPage },
                { CustomerField.EURegCode, SecurityPermissionId.CustomerCreateEURegCode },
                { CustomerField.RegCode, SecurityPermissionId.CustomerCreateRegCode },
                { CustomerField.TextiField1, SecurityPermissionId.CustomerCreateTextField1 },
                { CustomerField.TextiField2, SecurityPermissionId.CustomerCreateTextField2 },
                { CustomerField.DecimalField1, SecurityPermissionId.CustomerCreateDecimalField1 },
                { CustomerField.DecimalField2, SecurityPermissionId.CustomerCreateDecimalField2 },
                { CustomerField.IntegerField1, SecurityPermissionId.CustomerCreateIntegerField1 },
                { CustomerField.IntegerField2, SecurityPermissionId.CustomerCreateIntegerField2 },
                { CustomerField.Codelist1, SecurityPermissionId.CustomerCreateCodelist1 },
                { CustomerField.Codelist2, SecurityPermissionId.CustomerCreateCodelist2 },
                { CustomerField.Codelist3, SecurityPermissionId.CustomerCreateCodelist3 },
                { CustomerField.Codelist4, SecurityPermissionId.CustomerCreateCodelist4 },
                { CustomerField.Codelist5, SecurityPermissionId.CustomerCreateCodelist5 },
                { CustomerField.Codelist6, SecurityPermissionId.CustomerCreateCodelist6 },
                { CustomerField.Codelist7, SecurityPermissionId.CustomerCreateCodelist7 },
                { CustomerField.Codelist8, SecurityPermissionId.CustomerCreateCodelist8 },
                { CustomerField.Codelist9, SecurityPermissionId.CustomerCreateCodelist9 },
                { CustomerField.Codelist10, SecurityPermissionId.CustomerCreateCodelist10 },
                { CustomerField.Codelist11, SecurityPermissionId.CustomerCreateCodelist11 },
                { CustomerField.Codelist12, SecurityPermissionId.CustomerCreateCodelist12 },
                { CustomerField.Note, SecurityPermissionId.CustomerCreateNote },
                { CustomerField.VatCode, SecurityPermissionId.CustomerCreateVatCode },
                { CustomerField.STNote, SecurityPermissionId.CustomerCreateSTNote },
                { CustomerField.STVisitFrequency, SecurityPermissionId.CustomerCreateSTVisitFrequency },
                { CustomerField.STTextField1, SecurityPermissionId.CustomerCreateSTTextField1 },
                { CustomerField.STTextField2, SecurityPermissionId.CustomerCreateSTTextField2 },
                { CustomerField.STDecimalField1, SecurityPermissionId.CustomerCreateSTDecimalField1 },
                { CustomerField.STDecimalField2, SecurityPermissionId.CustomerCreateSTDecimalField2 },
                { CustomerField.STIntegerField1, SecurityPermissionId.CustomerCreateSTIntegerField1 },
                { CustomerField.STIntegerField2, SecurityPermissionId.CustomerCreateSTIntegerField2 },
                { CustomerField.STCodelist1, SecurityPermissionId.CustomerCreateSTCodelist1 },
                { CustomerField.STCodelist2, SecurityPermissionId.CustomerCreateSTCodelist2 },
                { CustomerField.STCodelist3, SecurityPermissionId.CustomerCreateSTCodelist3 },
                { CustomerField.STCodelist4, SecurityPermissionId.CustomerCreateSTCodelist4 },
                { CustomerField.STCodelist5, SecurityPermissionId.CustomerCreateSTCodelist5 },
                { CustomerField.STCodelist6, SecurityPermissionId.CustomerCreateSTCodelist6 },
                { CustomerField.STCodelist7, SecurityPermissionId.CustomerCreateSTCodelist7 },
                { CustomerField.STCodelist8, SecurityPermissionId.CustomerCreateSTCodelist8 },
                { CustomerField.STCodelist9, SecurityPermissionId.CustomerCreateSTCodelist9 },
                { CustomerField.STCodelist10, SecurityPermissionId.CustomerCreateSTCodelist10 },
                { CustomerField.STCodelist11, SecurityPermissionId.CustomerCreateSTCodelist11 },
                { CustomerField.STCodelist12, SecurityPermissionId.CustomerCreateSTCodelist12 },
                { CustomerField.STClassificationNode, SecurityPermissionId.CustomerCreateClassification }
            };

        /// <summary>
        /// Returns the change permission for a field through a direct dictionary lookup. For
        /// example, CustomerField.Name gives CustomerChangeName and
        /// CustomerField.SalesTeamAssignment gives CustomerChangeToSalesTeamAssignment. There is no
        /// fallback, so a caller passing a field that is not in the change table gets an exception
        /// rather than a default value.
        /// </summary>
        internal SecurityPermissionId ConvertChangeSecurityPermission(CustomerField customerField)
        {
            // The Dictionary indexer throws KeyNotFoundException when the key is absent, so any
            // CustomerField without a row in ChangeItems fails here.
            return ChangeItems[customerField];
        }
             
        /// <summary>
        /// Returns the create permission for a field, or null when the create table has no entry
        /// for it. The nullable return lets a caller tell a field with no create permission apart
        /// from one that has one. For example, Name and SalesTeamAssignment give null here even
        /// though both have change permissions.
        /// </summary>
        internal SecurityPermissionId? ConvertCreateSecurityPermission(CustomerField customerField)
        {
            // Starts as null, so a key that is not found falls straight through to the return.
            SecurityPermissionId? result = null;
            // Checks for the key first so the indexer below cannot throw KeyNotFoundException.
            if (CreateItems.ContainsKey(customerField))
            {
                // Reached only when the key exists.
                result = CreateItems[customerField];
            }

            // Returns either the mapped id or the null that was set before the check.
            return result;
        }
    }
}
