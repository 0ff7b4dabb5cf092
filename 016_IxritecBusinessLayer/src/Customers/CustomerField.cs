/*
 * Identifies customer fields with values 0 to 63, which have no gaps or aliases, covering
 * identity, contact, address, custom, sales-team and internal id fields.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerField
    {
        /// <summary>
        /// External ID
        /// </summary>
        Id = 0,
        Name = 1,
        Name2 = 2,
        Name3 = 3,
        Name4 = 4,

        Fax = 5,
        MobilePhone = 6,
        Phone = 7,
        Email = 8,

        Address = 9,
        Address2 = 10,
        City = 11,
        Zip = 12,
        Country = 13,
        State = 14,
        District = 15,

        WebPage = 16,
        EURegCode = 17,
        RegCode = 18,

        /// <summary>
        /// The custom fields at 19 to 36 are mirrored at 42 to 59 in the same order, so each ST
        /// member is 23 higher, for example Codelist1 = 25 and STCodelist1 = 48.
        /// </summary>
        TextiField1 = 19,
        TextiField2 = 20,
        DecimalField1 = 21,
        DecimalField2 = 22,
        IntegerField1 = 23,
        IntegerField2 = 24,
        Codelist1 = 25,
        Codelist2 = 26,
        Codelist3 = 27,
        Codelist4 = 28,
        Codelist5 = 29,
        Codelist6 = 30,
        Codelist7 = 31,
        Codelist8 = 32,
        Codelist9 = 33,
        Codelist10 = 34,
        Codelist11 = 35,
        Codelist12 = 36,

        Note = 37,

        VatCode = 38,

        // Sales team fields
        SalesTeamAssignment = 39,
        STNote = 40,
        STVisitFrequency = 41,

        STTextField1 = 42,
        STTextField2 = 43,
        STDecimalField1 = 44,
        STDecimalField2 = 45,
        STIntegerField1 = 46,
        STIntegerField2 = 47,
        STCodelist1 = 48,
        STCodelist2 = 49,
        STCodelist3 = 50,
        STCodelist4 = 51,
        STCodelist5 = 52,
        STCodelist6 = 53,
        STCodelist7 = 54,
        STCodelist8 = 55,
        STCodelist9 = 56,
        STCodelist10 = 57,
        STCodelist11 = 58,
        STCodelist12 = 59,

        STClassificationNode = 60,

        /// <summary>
        /// The internal ids come last, 61 to 63, separate from the external Id at 0.
        /// </summary>
        InternalCustomerId = 61,
        InternalCustomerAddressId = 62,
        InternalCustomerContactId = 63
    }
}
