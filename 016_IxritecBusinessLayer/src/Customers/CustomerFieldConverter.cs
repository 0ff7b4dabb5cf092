/*
 * Classifies each CustomerField value by the kind of data it holds: text, decimal, integer,
 * codelist, or one of two single-member kinds for SalesTeamAssignment and STClassificationNode.
 * The result is nullable. Any field without a case comes back as null. InternalCustomerId,
 * InternalCustomerAddressId and InternalCustomerContactId are examples: they have database columns
 * in CustomerFieldToDbValueConverter but no type here.
 */
using System;

namespace Ixritec.BusinessLayer.Customers
{
    internal class CustomerFieldConverter
    {
        public CustomerFieldType? GetCustomerFieldType(CustomerField customerField)
        {
            // Starts as null and stays so when no case matches, so callers must handle a missing
            // type instead of getting a default kind.
            CustomerFieldType? customerFieldType = null;
            switch (customerField)
            {
                // The text group includes Id and VatCode as well as the ST-prefixed note and text
                // fields; each case falls through to the single assignment below.
                case CustomerField.Id:
                case CustomerField.Name:
                case CustomerField.Name2:
                case CustomerField.Name3:
                case CustomerField.Name4:
                case CustomerField.Fax:
                case CustomerField.MobilePhone:
                case CustomerField.Phone:
                case CustomerField.Email:
                case CustomerField.Address:
                case CustomerField.Address2:
                case CustomerField.City:
                case CustomerField.Zip:
                case CustomerField.Country:
                case CustomerField.State:
                case CustomerField.District:
                case CustomerField.WebPage:
                case CustomerField.EURegCode:
                case CustomerField.RegCode:
                case CustomerField.TextiField1:
                case CustomerField.TextiField2:
                case CustomerField.Note:
                case CustomerField.VatCode:
                case CustomerField.STNote:
                case CustomerField.STTextField1:
                case CustomerField.STTextField2:
                    customerFieldType = CustomerFieldType.Text;
                    break;

                // The numbered decimal fields and their ST-prefixed counterparts share one type.
                case CustomerField.DecimalField1:
                case CustomerField.DecimalField2:
                case CustomerField.STDecimalField1:
                case CustomerField.STDecimalField2:
                    customerFieldType = CustomerFieldType.Decimal;
                    break;

                // STVisitFrequency is the one integer field outside the numbered pairs;
                // CustomerFieldToDbValueConverter maps it to CST_Frequency.
                case CustomerField.IntegerField1:
                case CustomerField.IntegerField2:
                case CustomerField.STVisitFrequency:
                case CustomerField.STIntegerField1:
                case CustomerField.STIntegerField2:
                    customerFieldType = CustomerFieldType.Integer;
                    break;

                // All twelve plain codelist fields and all twelve ST-prefixed ones count as
                // codelists, twenty-four cases in all.
                case CustomerField.Codelist1:
                case CustomerField.Codelist2:
                case CustomerField.Codelist3:
                case CustomerField.Codelist4:
                case CustomerField.Codelist5:
                case CustomerField.Codelist6:
                case CustomerField.Codelist7:
                case CustomerField.Codelist8:
                case CustomerField.Codelist9:
                case CustomerField.Codelist10:
                case CustomerField.Codelist11:
                case CustomerField.Codelist12:
                case CustomerField.STCodelist1:
                case CustomerField.STCodelist2:
                case CustomerField.STCodelist3:
                case CustomerField.STCodelist4:
                case CustomerField.STCodelist5:
                case CustomerField.STCodelist6:
                case CustomerField.STCodelist7:
                case CustomerField.STCodelist8:
                case CustomerField.STCodelist9:
                case CustomerField.STCodelist10:
                case CustomerField.STCodelist11:
                case CustomerField.STCodelist12:
                    customerFieldType = CustomerFieldType.Codelist;
                    break;

                // Each of the last two kinds has just one member, so a caller that tests for one
                // of these types has identified the field itself.
                case CustomerField.SalesTeamAssignment:
                    customerFieldType = CustomerFieldType.SalesTeamAssignment;
                    break;

                case CustomerField.STClassificationNode:
                    customerFieldType = CustomerFieldType.ClassificationNode;
                    break;
            }

            // Example: CustomerField.Codelist7 returns CustomerFieldType.Codelist, while
            // CustomerField.InternalCustomerId matches no case and returns null.
            return customerFieldType;
        }
    }
}
