/*
 * Assigns a fixed integer to every custom label of the business entities. Most entities get a
 * block whose base holds the text field, base+1 the integer and base+2 the decimal. Where a second
 * text/integer/decimal triple exists, it sits at base+3 to base+5, and the codelists follow
 * straight after the last of those fields. For example, Order uses 180, 181 and 182 with codelists
 * 183 to 188, while Campaign uses 160 to 165 with codelists 166 to 171. The layout is a convention
 * only, and nothing in the enum enforces it.
 */
namespace Ixritec.BusinessLayer.Codelists
{
    /// <summary>
    /// With no access modifier the enum is internal to its assembly. Every value is explicit and
    /// unique, so each integer maps back to exactly one name, and the order of declaration has no
    /// effect on the values. Enum.GetValues returns the members sorted by value, not in the order
    /// written here.
    /// </summary>
    enum CustomLabel
    {
        /// <summary>
        /// Activity starts at 1, so no member has the value 0, and default(CustomLabel) holds an
        /// unnamed value.
        /// </summary>
        ActivityCustomText = 1,
        ActivityCustomInteger = 2,
        ActivityCustomDecimal = 3,
        ActivityCodelist1 = 4,
        ActivityCodelist2 = 5,
        ActivityCodelist3 = 6,
        ActivityCodelist4 = 7,
        ActivityCodelist5 = 8,
        ActivityCodelist6 = 9,

        /// <summary>
        /// CashMovement has only the text, integer and decimal fields, 20 to 22, and no codelists.
        /// </summary>
        CashMovementCustomText = 20,
        CashMovementCustomInteger = 21,
        CashMovementCustomDecimal = 22,

        /// <summary>
        /// Members are declared Text, Text2, Integer, Integer2, Decimal, Decimal2, but their values
        /// follow the block layout, so CustomerSTCustomText2 is 83, right after
        /// CustomerSTCustomDecimal at 82.
        /// </summary>
        CustomerSTCustomText = 80,
        CustomerSTCustomText2 = 83,
        CustomerSTCustomInteger = 81,
        CustomerSTCustomInteger2 = 84,
        CustomerSTCustomDecimal = 82,
        CustomerSTCustomDecimal2 = 85,
        /// <summary>
        /// Twelve codelists, 86 to 97, fill the rest of the block that starts at 80.
        /// </summary>
        CustomerSTCodelist1 = 86,
        CustomerSTCodelist2 = 87,
        CustomerSTCodelist3 = 88,
        CustomerSTCodelist4 = 89,
        CustomerSTCodelist5 = 90,
        CustomerSTCodelist6 = 91,
        CustomerSTCodelist7 = 92,
        CustomerSTCodelist8 = 93,
        CustomerSTCodelist9 = 94,
        CustomerSTCodelist10 = 95,
        CustomerSTCodelist11 = 96,
        CustomerSTCodelist12 = 97,

        /// <summary>
        /// Customer repeats the CustomerST layout exactly 20 higher, for example
        /// CustomerSTCodelist5 = 90 and CustomerCodelist5 = 110.
        /// </summary>
        CustomerCustomText = 100,
        CustomerCustomText2 = 103,
        CustomerCustomInteger = 101,
        CustomerCustomInteger2 = 104,
        CustomerCustomDecimal = 102,
        CustomerCustomDecimal2 = 105,
        CustomerCodelist1 = 106,
        CustomerCodelist2 = 107,
        CustomerCodelist3 = 108,
        CustomerCodelist4 = 109,
        CustomerCodelist5 = 110,
        CustomerCodelist6 = 111,
        CustomerCodelist7 = 112,
        CustomerCodelist8 = 113,
        CustomerCodelist9 = 114,
        CustomerCodelist10 = 115,
        CustomerCodelist11 = 116,
        CustomerCodelist12 = 117,

        CampaignCustomText = 160,
        CampaignCustomText2 = 163,
        CampaignCustomInteger = 161,
        CampaignCustomInteger2 = 164,
        CampaignCustomDecimal = 162,
        CampaignCustomDecimal2 = 165,
        CampaignCodelist1 = 166,
        CampaignCodelist2 = 167,
        CampaignCodelist3 = 168,
        CampaignCodelist4 = 169,
        CampaignCodelist5 = 170,
        CampaignCodelist6 = 171,

        /// <summary>
        /// Order, OrderRow and the movement blocks below have a single triple, so their six
        /// codelists begin at base+3, for example OrderCodelist1 = 183.
        /// </summary>
        OrderCustomText = 180,
        OrderCustomInteger = 181,
        OrderCustomDecimal = 182,
        OrderCodelist1 = 183,
        OrderCodelist2 = 184,
        OrderCodelist3 = 185,
        OrderCodelist4 = 186,
        OrderCodelist5 = 187,
        OrderCodelist6 = 188,

        OrderRowCustomText = 200,
        OrderRowCustomInteger = 201,
        OrderRowCustomDecimal = 202,
        OrderRowCodelist1 = 203,
        OrderRowCodelist2 = 204,
        OrderRowCodelist3 = 205,
        OrderRowCodelist4 = 206,
        OrderRowCodelist5 = 207,
        OrderRowCodelist6 = 208,

        /// <summary>
        /// PosMaterialMovement at 260 and its item block at 280 sit 20 apart with identical
        /// offsets, so both Codelist3 members end in 5: 265 and 285.
        /// </summary>
        PosMaterialMovementCustomText = 260,
        PosMaterialMovementCustomInteger = 261,
        PosMaterialMovementCustomDecimal = 262,
        PosMaterialMovementCodelist1 = 263,
        PosMaterialMovementCodelist2 = 264,
        PosMaterialMovementCodelist3 = 265,
        PosMaterialMovementCodelist4 = 266,
        PosMaterialMovementCodelist5 = 267,
        PosMaterialMovementCodelist6 = 268,

        PosMaterialMovementItemCustomText = 280,
        PosMaterialMovementItemCustomInteger = 281,
        PosMaterialMovementItemCustomDecimal = 282,
        PosMaterialMovementItemCodelist1 = 283,
        PosMaterialMovementItemCodelist2 = 284,
        PosMaterialMovementItemCodelist3 = 285,
        PosMaterialMovementItemCodelist4 = 286,
        PosMaterialMovementItemCodelist5 = 287,
        PosMaterialMovementItemCodelist6 = 288,

        /// <summary>
        /// Product numbers its first triple as Text1, Integer1 and Decimal1, and its values follow
        /// the two-triple layout from 300 to 311.
        /// </summary>
        ProductCustomText1 = 300,
        ProductCustomInteger1 = 301,
        ProductCustomDecimal1 = 302,
        ProductCustomText2 = 303,
        ProductCustomInteger2 = 304,
        ProductCustomDecimal2 = 305,
        ProductCodelist1 = 306,
        ProductCodelist2 = 307,
        ProductCodelist3 = 308,
        ProductCodelist4 = 309,
        ProductCodelist5 = 310,
        ProductCodelist6 = 311,
        /// <summary>
        /// Codelists 7 to 12 do not continue at 312 but sit in a separate range, 1660 to 1665,
        /// above every other block.
        /// </summary>
        ProductCodelist7 = 1660,
        ProductCodelist8 = 1661,
        ProductCodelist9 = 1662,
        ProductCodelist10 = 1663,
        ProductCodelist11 = 1664,
        ProductCodelist12 = 1665,

        OpenItemCustomText = 580,
        OpenItemCustomInteger = 581,
        OpenItemCustomDecimal = 582,
        OpenItemCodelist1 = 583,
        OpenItemCodelist2 = 584,
        OpenItemCodelist3 = 585,
        OpenItemCodelist4 = 586,
        OpenItemCodelist5 = 587,
        OpenItemCodelist6 = 588,

        PaymentTermCustomText = 680,
        PaymentTermCustomInteger = 681,
        PaymentTermCustomDecimal = 682,

        /// <summary>
        /// ProductST mirrors Product 400 higher only for its first twelve members.
        /// ProductSTCodelist6 is 711 against ProductCodelist6 at 311, but ProductSTCodelist7 is 712
        /// while ProductCodelist7 is 1660.
        /// </summary>
        ProductSTCustomText = 700,
        ProductSTCustomInteger = 701,
        ProductSTCustomDecimal = 702,
        ProductSTCustomText2 = 703,
        ProductSTCustomInteger2 = 704,
        ProductSTCustomDecimal2 = 705,
        ProductSTCodelist1 = 706,
        ProductSTCodelist2 = 707,
        ProductSTCodelist3 = 708,
        ProductSTCodelist4 = 709,
        ProductSTCodelist5 = 710,
        ProductSTCodelist6 = 711,
        ProductSTCodelist7 = 712,
        ProductSTCodelist8 = 713,
        ProductSTCodelist9 = 714,
        ProductSTCodelist10 = 715,
        ProductSTCodelist11 = 716,
        ProductSTCodelist12 = 717,

        /// <summary>
        /// CampaignProduct and ProductListingData below have both triples but no codelists.
        /// </summary>
        CampaignProductCustomText = 740,
        CampaignProductCustomText2 = 743,
        CampaignProductCustomInteger = 741,
        CampaignProductCustomInteger2 = 744,
        CampaignProductCustomDecimal = 742,
        CampaignProductCustomDecimal2 = 745,

        ProductListingDataCustomText = 800,
        ProductListingDataCustomText2 = 803,
        ProductListingDataCustomInteger = 801,
        ProductListingDataCustomInteger2 = 804,
        ProductListingDataCustomDecimal = 802,
        ProductListingDataCustomDecimal2 = 805,

        FormCustomText = 820,
        FormCustomInteger = 821,
        FormCustomDecimal = 822,
        FormCodelist1 = 823,
        FormCodelist2 = 824,
        FormCodelist3 = 825,
        FormCodelist4 = 826,
        FormCodelist5 = 827,
        FormCodelist6 = 828,

        MonitoringDefinitionCustomText = 840,
        MonitoringDefinitionCustomInteger = 841,
        MonitoringDefinitionCustomDecimal = 842,
        MonitoringDefinitionCodelist1 = 843,
        MonitoringDefinitionCodelist2 = 844,
        MonitoringDefinitionCodelist3 = 845,
        MonitoringDefinitionCodelist4 = 846,
        MonitoringDefinitionCodelist5 = 847,
        MonitoringDefinitionCodelist6 = 848,

        /// <summary>
        /// PosMaterial, 880 to 891, uses the same two-triple layout as the first twelve Product
        /// members.
        /// </summary>
        PosMaterialCustomText1 = 880,
        PosMaterialCustomInteger1 = 881,
        PosMaterialCustomDecimal1 = 882,
        PosMaterialCustomText2 = 883,
        PosMaterialCustomInteger2 = 884,
        PosMaterialCustomDecimal2 = 885,
        PosMaterialCodelist1 = 886,
        PosMaterialCodelist2 = 887,
        PosMaterialCodelist3 = 888,
        PosMaterialCodelist4 = 889,
        PosMaterialCodelist5 = 890,
        PosMaterialCodelist6 = 891,

        FormQuestionCustomText = 900,
        FormQuestionCustomInteger = 901,
        FormQuestionCustomDecimal = 902,
        FormQuestionCodelist1 = 903,
        FormQuestionCodelist2 = 904,
        FormQuestionCodelist3 = 905,
        FormQuestionCodelist4 = 906,
        FormQuestionCodelist5 = 907,
        FormQuestionCodelist6 = 908,

        PlanogramCustomText = 940,
        PlanogramCustomInteger = 941,
        PlanogramCustomDecimal = 942,
        PlanogramCodelist1 = 943,
        PlanogramCodelist2 = 944,
        PlanogramCodelist3 = 945,
        PlanogramCodelist4 = 946,
        PlanogramCodelist5 = 947,
        PlanogramCodelist6 = 948,

        /// <summary>
        /// LocationQuestion here and Car below hold only a single triple each.
        /// </summary>
        LocationQuestionCustomText = 1020,
        LocationQuestionCustomInteger = 1021,
        LocationQuestionCustomDecimal = 1022,

        CarCustomText = 1080,
        CarCustomInteger = 1081,
        CarCustomDecimal = 1082,

        CompensationCustomText = 1100,
        CompensationCustomInteger = 1101,
        CompensationCustomDecimal = 1102,
        CompensationCodelist1 = 1103,
        CompensationCodelist2 = 1104,
        CompensationCodelist3 = 1105,
        CompensationCodelist4 = 1106,
        CompensationCodelist5 = 1107,
        CompensationCodelist6 = 1108,

        /// <summary>
        /// Invoice starts at 1127 rather than a multiple of 20 but keeps the usual offsets: text
        /// 1127, integer 1128, decimal 1129 and codelists 1130 to 1135.
        /// </summary>
        InvoiceCustomText = 1127,
        InvoiceCustomInteger = 1128,
        InvoiceCustomDecimal = 1129,
        InvoiceCodelist1 = 1130,
        InvoiceCodelist2 = 1131,
        InvoiceCodelist3 = 1132,
        InvoiceCodelist4 = 1133,
        InvoiceCodelist5 = 1134,
        InvoiceCodelist6 = 1135,

        CompensationItemCustomText = 1150,
        CompensationItemCustomInteger = 1151,
        CompensationItemCustomDecimal = 1152,
        CompensationItemCodelist1 = 1153,
        CompensationItemCodelist2 = 1154,
        CompensationItemCodelist3 = 1155,
        CompensationItemCodelist4 = 1156,
        CompensationItemCodelist5 = 1157,
        CompensationItemCodelist6 = 1158,

        /// <summary>
        /// These three labels, 1220 to 1222, are numbered VAT labels rather than text, integer or
        /// decimal fields.
        /// </summary>
        CustomerVat1 = 1220,
        CustomerVat2 = 1221,
        CustomerVat3 = 1222,

        /// <summary>
        /// The codelists are declared before the fields and the names leave out Custom, but the
        /// values still follow the layout, with text at 1240 and codelists from 1246.
        /// </summary>
        BookingSheetDefinitionCodelist1 = 1246,
        BookingSheetDefinitionCodelist2 = 1247,
        BookingSheetDefinitionCodelist3 = 1248,
        BookingSheetDefinitionCodelist4 = 1249,
        BookingSheetDefinitionCodelist5 = 1250,
        BookingSheetDefinitionCodelist6 = 1251,
        BookingSheetDefinitionText = 1240,
        BookingSheetDefinitionInteger = 1241,
        BookingSheetDefinitionDecimal = 1242,
        BookingSheetDefinitionText2 = 1243,
        BookingSheetDefinitionInteger2 = 1244,
        BookingSheetDefinitionDecimal2 = 1245,

        BookingSheetProductCustomText = 1260,
        BookingSheetProductCustomInteger = 1261,
        BookingSheetProductCustomDecimal = 1262,
        BookingSheetProductCustomText2 = 1263,
        BookingSheetProductCustomInteger2 = 1264,
        BookingSheetProductCustomDecimal2 = 1265,
        BookingSheetProductCodelist1 = 1266,
        BookingSheetProductCodelist2 = 1267,
        BookingSheetProductCodelist3 = 1268,
        BookingSheetProductCodelist4 = 1269,
        BookingSheetProductCodelist5 = 1270,
        BookingSheetProductCodelist6 = 1271,

        /// <summary>
        /// Like PaymentItem and BookingSheetOrder, these names leave out Custom;
        /// ActivityAttendingContact has only a triple, 1340 to 1342.
        /// </summary>
        ActivityAttendingContactText = 1340,
        ActivityAttendingContactInteger = 1341,
        ActivityAttendingContactDecimal = 1342,

        PaymentItemText = 1360,
        PaymentItemInteger = 1361,
        PaymentItemDecimal = 1362,
        PaymentItemCodelist1 = 1363,
        PaymentItemCodelist2 = 1364,
        PaymentItemCodelist3 = 1365,
        PaymentItemCodelist4 = 1366,
        PaymentItemCodelist5 = 1367,
        PaymentItemCodelist6 = 1368,

        /// <summary>
        /// BookingSheetOrder uses both triples, 1380 to 1385, and then six codelists, 1386 to 1391,
        /// which is the highest block apart from the Product codelists.
        /// </summary>
        BookingSheetOrderText = 1380,
        BookingSheetOrderInteger = 1381,
        BookingSheetOrderDecimal = 1382,
        BookingSheetOrderText2 = 1383,
        BookingSheetOrderInteger2 = 1384,
        BookingSheetOrderDecimal2 = 1385,
        BookingSheetOrderCodelist1 = 1386,
        BookingSheetOrderCodelist2 = 1387,
        BookingSheetOrderCodelist3 = 1388,
        BookingSheetOrderCodelist4 = 1389,
        BookingSheetOrderCodelist5 = 1390,
        BookingSheetOrderCodelist6 = 1391,
    }
}
