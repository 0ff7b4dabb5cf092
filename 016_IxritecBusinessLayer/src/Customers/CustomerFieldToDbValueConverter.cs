/*
 * Translates between CustomerField values and the database column names that hold them, in both
 * directions. Each name is a private constant, and the constants are gathered into one static
 * dictionary keyed by field. The two Convert overloads read that dictionary: one by key lookup,
 * the other by scanning the values with a case-insensitive comparison. Every field that
 * CustomerFieldConverter assigns a type to has an entry here. Three internal-id fields have
 * entries here but no type there.
 */
namespace Ixritec.BusinessLayer.Customers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class CustomerFieldToDbValueConverter
    {
        /// <summary>
        /// Columns for the customer's own data carry the CUS_ prefix; the field named Id maps to
        /// CUS_RealID, not to a column named after it.
        /// </summary>
        private const string Id = "CUS_RealID";
        private const string Name = "CUS_Name";
        private const string Name2 = "CUS_Name2";
        private const string Name3 = "CUS_Name3";
        private const string Name4 = "CUS_Name4";
        private const string Fax = "CUS_Fax";
        /// <summary>
        /// MobilePhone maps to CUS_Mobile and WebPage to CUS_WWW, so column names cannot be derived
        /// from field names by a rule; lookups must go through the table.
        /// </summary>
        private const string MobilePhone = "CUS_Mobile";
        private const string Phone = "CUS_Phone";
        private const string Email = "CUS_Email";
        private const string Address = "CUS_Addr1";
        private const string Address2 = "CUS_Addr2";
        private const string City = "CUS_City";
        private const string Zip = "CUS_ZIP";
        private const string Country = "CUS_Country";
        private const string State = "CUS_State";
        private const string District = "CUS_District";
        private const string WebPage = "CUS_WWW";
        /// <summary>
        /// The constant is spelled EuRegCode while its dictionary key is CustomerField.EURegCode;
        /// only the key and the string value matter to callers.
        /// </summary>
        private const string EuRegCode = "CUS_EuRegCode";
        private const string RegCode = "CUS_RegCode";
        /// <summary>
        /// The numbered text, decimal and integer fields use the TReserved, NReserved and LReserved
        /// columns; the first field of each pair takes the column with no number and the second
        /// adds 2, so DecimalField2 resolves to CUS_NReserved2.
        /// </summary>
        private const string TextiField1 = "CUS_TReserved";
        private const string TextiField2 = "CUS_TReserved2";
        private const string DecimalField1 = "CUS_NReserved";
        private const string DecimalField2 = "CUS_NReserved2";
        private const string IntegerField1 = "CUS_LReserved";
        private const string IntegerField2 = "CUS_LReserved2";
        /// <summary>
        /// Codelist fields map one to one by number, Codelist1 to CUS_CL1 up to Codelist12 to
        /// CUS_CL12; the ST-prefixed codelists below follow the same numbering with CST_CL.
        /// </summary>
        private const string Codelist1 = "CUS_CL1";
        private const string Codelist2 = "CUS_CL2";
        private const string Codelist3 = "CUS_CL3";
        private const string Codelist4 = "CUS_CL4";
        private const string Codelist5 = "CUS_CL5";
        private const string Codelist6 = "CUS_CL6";
        private const string Codelist7 = "CUS_CL7";
        private const string Codelist8 = "CUS_CL8";
        private const string Codelist9 = "CUS_CL9";
        private const string Codelist10 = "CUS_CL10";
        private const string Codelist11 = "CUS_CL11";
        private const string Codelist12 = "CUS_CL12";
        private const string Note = "CUS_Note";
        /// <summary>
        /// The dictionary keys this ST_ID column to the SalesTeamAssignment field; no field named
        /// STId exists in it.
        /// </summary>
        private const string STId = "ST_ID";
        /// <summary>
        /// The ST-prefixed fields read CST_ columns and repeat the customer pattern: a note, a
        /// frequency, two reserved columns of each kind and twelve codelists.
        /// </summary>
        private const string STNote = "CST_Note";
        private const string STVisitFrequency = "CST_Frequency";
        private const string STTextField1 = "CST_TReserved";
        private const string STTextField2 = "CST_TReserved2";
        private const string STDecimalField1 = "CST_NReserved";
        private const string STDecimalField2 = "CST_NReserved2";
        private const string STIntegerField1 = "CST_LReserved";
        private const string STIntegerField2 = "CST_LReserved2";
        private const string STCodelist1 = "CST_CL1";
        private const string STCodelist2 = "CST_CL2";
        private const string STCodelist3 = "CST_CL3";
        private const string STCodelist4 = "CST_CL4";
        private const string STCodelist5 = "CST_CL5";
        private const string STCodelist6 = "CST_CL6";
        private const string STCodelist7 = "CST_CL7";
        private const string STCodelist8 = "CST_CL8";
        private const string STCodelist9 = "CST_CL9";
        private const string STCodelist10 = "CST_CL10";
        private const string STCodelist11 = "CST_CL11";
        private const string STCodelist12 = "CST_CL12";
        private const string VatCode = "CUS_VATCode";
        /// <summary>
        /// STClassificationNode maps to CHN_ID, which, like ST_ID, has neither the CUS_ nor the
        /// CST_ prefix.
        /// </summary>
        private const string STClassificationNode = "CHN_ID";
        /// <summary>
        /// Names for the three internal-id fields; they take part in both Convert overloads like
        /// any other column, though CustomerFieldConverter gives them no type.
        /// </summary>
        private const string InternalCustomerId = "InternalID_CUS_ID";
        private const string InternalCustomerAddressId = "InternalID_CUSA_ID";
        private const string InternalCustomerContactId = "InternalID_CUSC_ID";

        /// <summary>
        /// Built once when the class is first used and shared by every instance, since it is
        /// static. Keys must be unique, or the initializer throws ArgumentException while the type
        /// initializes. The values are also distinct even when case is ignored, so the reverse
        /// lookup in Convert(string) finds at most one entry. Adding a field needs both a constant
        /// and a line here, or the forward Convert throws for it.
        /// </summary>
        private static readonly Dictionary<CustomerField, string> Items = new Dictionary<CustomerField, string>
                                                                              {
                                                                                  { CustomerField.Id, Id }, 
                                                                                  { CustomerField.Name, Name }, 
                                                                                  { CustomerField.Name2, Name2 }, 
                                                                                  { CustomerField.Name3, Name3 }, 
                                                                                  { CustomerField.Name4, Name4 }, 
                                                                                  { CustomerField.Fax, Fax }, 
                                                                                  { CustomerField.MobilePhone, MobilePhone }, 
                                                                                  { CustomerField.Phone, Phone }, 
                                                                                  { CustomerField.Email, Email }, 
                                                                                  { CustomerField.Address, Address }, 
                                                                                  { CustomerField.Address2, Address2 }, 
                                                                                  { CustomerField.City, City }, 
                                                                                  { CustomerField.Zip, Zip }, 
                                                                                  { CustomerField.Country, Country }, 
                                                                                  { CustomerField.State, State }, 
                                                                                  { CustomerField.District, District }, 
                                                                                  { CustomerField.WebPage, WebPage }, 
                                                                                  { CustomerField.EURegCode, EuRegCode }, 
                                                                                  { CustomerField.RegCode, RegCode }, 
                                                                                  { CustomerField.TextiField1, TextiField1 }, 
                                                                                  { CustomerField.TextiField2, TextiField2 }, 
                                                                                  { CustomerField.DecimalField1, DecimalField1 }, 
                                                                                  { CustomerField.DecimalField2, DecimalField2 }, 
                                                                                  { CustomerField.IntegerField1, IntegerField1 }, 
                                                                                  { CustomerField.IntegerField2, IntegerField2 }, 
                                                                                  { CustomerField.Codelist1, Codelist1 }, 
                                                                                  { CustomerField.Codelist2, Codelist2 }, 
                                                                                  { CustomerField.Codelist3, Codelist3 }, 
                                                                                  { CustomerField.Codelist4, Codelist4 }, 
                                                                                  { CustomerField.Codelist5, Codelist5 }, 
                                                                                  { CustomerField.Codelist6, Codelist6 }, 
                                                                                  { CustomerField.Codelist7, Codelist7 }, 
                                                                                  { CustomerField.Codelist8, Codelist8 }, 
                                                                                  { CustomerField.Codelist9, Codelist9 }, 
                                                                                  { CustomerField.Codelist10, Codelist10 }, 
                                                                                  { CustomerField.Codelist11, Codelist11 }, 
                                                                                  { CustomerField.Codelist12, Codelist12 }, 
                                                                                  { CustomerField.Note, Note }, 
                                                                                  { CustomerField.VatCode, VatCode }, 
                                                                                  { CustomerField.SalesTeamAssignment, STId }, 
                                                                                  { CustomerField.STNote, STNote }, 
                                                                                  { CustomerField.STVisitFrequency, STVisitFrequency }, 
                                                                                  { CustomerField.STTextField1, STTextField1 }, 
                                                                                  { CustomerField.STTextField2, STTextField2 }, 
                                                                                  { CustomerField.STDecimalField1, STDecimalField1 }, 
                                                                                  { CustomerField.STDecimalField2, STDecimalField2 }, 
                                                                                  { CustomerField.STIntegerField1, STIntegerField1 }, 
                                                                                  { CustomerField.STIntegerField2, STIntegerField2 }, 
                                                                                  { CustomerField.STCodelist1, STCodelist1 }, 
                                                                                  { CustomerField.STCodelist2, STCodelist2 }, 
                                                                                  { CustomerField.STCodelist3, STCodelist3 }, 
                                                                                  { CustomerField.STCodelist4, STCodelist4 }, 
                                                                                  { CustomerField.STCodelist5, STCodelist5 }, 
                                                                                  { CustomerField.STCodelist6, STCodelist6 }, 
                                                                                  { CustomerField.STCodelist7, STCodelist7 }, 
                                                                                  { CustomerField.STCodelist8, STCodelist8 }, 
                                                                                  { CustomerField.STCodelist9, STCodelist9 }, 
                                                                                  { CustomerField.STCodelist10, STCodelist10 }, 
                                                                                  { CustomerField.STCodelist11, STCodelist11 }, 
                                                                                  { CustomerField.STCodelist12, STCodelist12 }, 
                                                                                  { CustomerField.STClassificationNode, STClassificationNode }, 
                                                                                  { CustomerField.InternalCustomerId, InternalCustomerId }, 
                                                                                  { CustomerField.InternalCustomerAddressId, InternalCustomerAddressId }, 
                                                                                  { CustomerField.InternalCustomerContactId, InternalCustomerContactId }
                                                                              };

        /// <summary>
        /// Returns the column name for a field by direct dictionary lookup, for example
        /// CustomerField.Zip gives CUS_ZIP and CustomerField.STVisitFrequency gives CST_Frequency.
        /// </summary>
        internal string Convert(CustomerField customerField)
        {
            // The indexer throws KeyNotFoundException for a field with no entry, so an unmapped
            // field fails here instead of yielding a null name.
            return Items[customerField];
        }

        /// <summary>
        /// Reverse lookup from a column name back to its field; the match ignores case, so cus_zip,
        /// CUS_ZIP and Cus_Zip all return CustomerField.Zip.
        /// </summary>
        internal CustomerField Convert(string customerField)
        {
            // First walks the entries one by one, so each call is a linear scan over all mappings.
            // When no value matches, including a null input, which string.Compare treats as
            // unequal, First throws InvalidOperationException. Because every value is distinct,
            // names round-trip: Convert(Convert(f)) gives f back for every mapped field.
            return Items.First(x => string.Compare(customerField, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
