/*
 * Holds the fixed names used for customer configuration: the configuration name, section and
 * element names, parameter kinds, and many built-in value keys. Built-in keys come as label and
 * value pairs in several groups: twelve codelists, reserved text, integer and decimal fields in
 * two slots, the same sets again with a SalesTeam prefix, and general info. A few flags and the
 * last visit date have a single key. The string value, not the identifier, is the key, so renaming
 * an identifier changes nothing while editing a value does.
 */
namespace Ixritec.BusinessLayer.Customers.Repository
{
  internal class CustomerConfigurationConst
  {
    /// <summary>
    /// Configuration name, kept apart from the section and element names below.
    /// </summary>
    internal const string ConfigNameCustomer = "CustomerData";
    /// <summary>
    /// CustomerInformations and CustomCustomerInformations differ only by the Custom prefix, and
    /// CustomerInfo is a separate shorter key, so they must not be swapped.
    /// </summary>
    internal const string CustomerInformations = "CustomerInformations";
    internal const string CustomerVisitPriority = "CustomerVisitPriority";
    internal const string CustomerInfo = "CustomerInfo";
    internal const string ColorIntervals = "ColorIntervals";
    internal const string Interval = "Interval";
    internal const string Parameters = "Parameters";
    internal const string BuiltInParameter = "BuiltInParameter";
    internal const string CustomParameter = "CustomParameter";
    /// <summary>
    /// The identifiers CalculationMethodParameter and LastVisitPerformedByParameter carry a
    /// Parameter suffix that their string values lack.
    /// </summary>
    internal const string CalculationMethodParameter = "CalculationMethod";
    internal const string LastVisitPerformedByParameter = "LastVisitPerformedBy";
    internal const string CustomCustomerInfo = "CustomCustomerInformations";
    /// <summary>
    /// MacroId and GenInfoType hold the generic values Id and Type, which on their own say nothing
    /// of macros or general info.
    /// </summary>
    internal const string MacroId = "Id";
    internal const string GenInfoType = "Type";
    /// <summary>
    /// Codelist label keys numbered 1 to 12; each has a Value key below with the same number.
    /// </summary>
    internal const string BuiltInValueCodelist1Label = "Codelist1Label";
    internal const string BuiltInValueCodelist2Label = "Codelist2Label";
    internal const string BuiltInValueCodelist3Label = "Codelist3Label";
    internal const string BuiltInValueCodelist4Label = "Codelist4Label";
    internal const string BuiltInValueCodelist5Label = "Codelist5Label";
    internal const string BuiltInValueCodelist6Label = "Codelist6Label";
    internal const string BuiltInValueCodelist7Label = "Codelist7Label";
    internal const string BuiltInValueCodelist8Label = "Codelist8Label";
    internal const string BuiltInValueCodelist9Label = "Codelist9Label";
    internal const string BuiltInValueCodelist10Label = "Codelist10Label";
    internal const string BuiltInValueCodelist11Label = "Codelist11Label";
    internal const string BuiltInValueCodelist12Label = "Codelist12Label";

    /// <summary>
    /// Value counterparts of the twelve label keys; number N here pairs with number N above.
    /// </summary>
    internal const string BuiltInValueCodelist1Value = "Codelist1Value";
    internal const string BuiltInValueCodelist2Value = "Codelist2Value";
    internal const string BuiltInValueCodelist3Value = "Codelist3Value";
    internal const string BuiltInValueCodelist4Value = "Codelist4Value";
    internal const string BuiltInValueCodelist5Value = "Codelist5Value";
    internal const string BuiltInValueCodelist6Value = "Codelist6Value";
    internal const string BuiltInValueCodelist7Value = "Codelist7Value";
    internal const string BuiltInValueCodelist8Value = "Codelist8Value";
    internal const string BuiltInValueCodelist9Value = "Codelist9Value";
    internal const string BuiltInValueCodelist10Value = "Codelist10Value";
    internal const string BuiltInValueCodelist11Value = "Codelist11Value";
    internal const string BuiltInValueCodelist12Value = "Codelist12Value";
    /// <summary>
    /// Reserved-field labels. In the identifiers T, L and N match the Text, Integer and Decimal
    /// written in the values, across two slots (no suffix and 2).
    /// </summary>
    internal const string BuiltInValueTReservedLabel = "TextReservedLabel";
    internal const string BuiltInValueLReservedLabel = "IntegerReservedLabel";
    internal const string BuiltInValueNReservedLabel = "DecimalReservedLabel";
    internal const string BuiltInValueTReserved2Label = "TextReserved2Label";
    internal const string BuiltInValueLReserved2Label = "IntegerReserved2Label";
    internal const string BuiltInValueNReserved2Label = "DecimalReserved2Label";

    /// <summary>
    /// Value keys for the same six reserved fields, in the same order as their labels.
    /// </summary>
    internal const string BuiltInValueTReservedValue = "TextReservedValue";
    internal const string BuiltInValueLReservedValue = "IntegerReservedValue";
    internal const string BuiltInValueNReservedValue = "DecimalReservedValue";
    internal const string BuiltInValueTReserved2Value = "TextReserved2Value";
    internal const string BuiltInValueLReserved2Value = "IntegerReserved2Value";
    internal const string BuiltInValueNReserved2Value = "DecimalReserved2Value";

    /// <summary>
    /// Sales-team copies of the codelist keys: the identifiers add St, the values add a SalesTeam
    /// prefix, and they are numbered 1 to 12 as before.
    /// </summary>
    internal const string BuiltInValueStCodelist1Label = "SalesTeamCodelist1Label";
    internal const string BuiltInValueStCodelist2Label = "SalesTeamCodelist2Label";
    internal const string BuiltInValueStCodelist3Label = "SalesTeamCodelist3Label";
    internal const string BuiltInValueStCodelist4Label = "SalesTeamCodelist4Label";
    internal const string BuiltInValueStCodelist5Label = "SalesTeamCodelist5Label";
    internal const string BuiltInValueStCodelist6Label = "SalesTeamCodelist6Label";
    internal const string BuiltInValueStCodelist7Label = "SalesTeamCodelist7Label";
    internal const string BuiltInValueStCodelist8Label = "SalesTeamCodelist8Label";
    internal const string BuiltInValueStCodelist9Label = "SalesTeamCodelist9Label";
    internal const string BuiltInValueStCodelist10Label = "SalesTeamCodelist10Label";
    internal const string BuiltInValueStCodelist11Label = "SalesTeamCodelist11Label";
    internal const string BuiltInValueStCodelist12Label = "SalesTeamCodelist12Label";

    /// <summary>
    /// Sales-team codelist value keys, paired by number with the labels above.
    /// </summary>
    internal const string BuiltInValueStCodelist1Value = "SalesTeamCodelist1Value";
    internal const string BuiltInValueStCodelist2Value = "SalesTeamCodelist2Value";
    internal const string BuiltInValueStCodelist3Value = "SalesTeamCodelist3Value";
    internal const string BuiltInValueStCodelist4Value = "SalesTeamCodelist4Value";
    internal const string BuiltInValueStCodelist5Value = "SalesTeamCodelist5Value";
    internal const string BuiltInValueStCodelist6Value = "SalesTeamCodelist6Value";
    internal const string BuiltInValueStCodelist7Value = "SalesTeamCodelist7Value";
    internal const string BuiltInValueStCodelist8Value = "SalesTeamCodelist8Value";
    internal const string BuiltInValueStCodelist9Value = "SalesTeamCodelist9Value";
    internal const string BuiltInValueStCodelist10Value = "SalesTeamCodelist10Value";
    internal const string BuiltInValueStCodelist11Value = "SalesTeamCodelist11Value";
    internal const string BuiltInValueStCodelist12Value = "SalesTeamCodelist12Value";
    /// <summary>
    /// Sales-team reserved-field labels, with the same T, L, N and slot scheme as the customer
    /// ones.
    /// </summary>
    internal const string BuiltInValueStTReservedLabel = "SalesTeamTextReservedLabel";
    internal const string BuiltInValueStLReservedLabel = "SalesTeamIntegerReservedLabel";
    internal const string BuiltInValueStNReservedLabel = "SalesTeamDecimalReservedLabel";
    internal const string BuiltInValueStTReserved2Label = "SalesTeamTextReserved2Label";
    internal const string BuiltInValueStLReserved2Label = "SalesTeamIntegerReserved2Label";
    internal const string BuiltInValueStNReserved2Label = "SalesTeamDecimalReserved2Label";

    /// <summary>
    /// Sales-team reserved-field values, paired with the labels just above.
    /// </summary>
    internal const string BuiltInValueStTReservedValue = "SalesTeamTextReservedValue";
    internal const string BuiltInValueStLReservedValue = "SalesTeamIntegerReservedValue";
    internal const string BuiltInValueStNReservedValue = "SalesTeamDecimalReservedValue";
    internal const string BuiltInValueStTReserved2Value = "SalesTeamTextReserved2Value";
    internal const string BuiltInValueStLReserved2Value = "SalesTeamIntegerReserved2Value";
    internal const string BuiltInValueStNReserved2Value = "SalesTeamDecimalReserved2Value";

    /// <summary>
    /// Single built-in keys with no Label or Value suffix.
    /// </summary>
    internal const string BuiltInValueActivityBlock = "ActivityBlock";
    internal const string BuiltInValueDocumentBlock = "DocumentBlock";
    internal const string BuiltInValueCreditBlock = "CreditBlock";
    internal const string BuiltInValueCashOnly = "CashOnly";
    internal const string BuiltInValueHardListing = "HardListing";
    internal const string BuiltInValueSoftListing = "SoftListing";
    internal const string BuiltInValueWholesaler = "Wholesaler";
    internal const string BuiltInValueAggregateInvoice = "AggregateInvoice";
    internal const string BuiltInValueIndirect = "Indirect";
    internal const string BuiltInValueProspect = "Prospect";
    /// <summary>
    /// General info breaks from the single keys around it and is split into a label key and a value
    /// key.
    /// </summary>
    internal const string BuiltInValueGenInfoLabel = "GenInfoLabel";
    internal const string BuiltInValueGenInfoValue = "GenInfoValue";
    /// <summary>
    /// LastVisitDate is a single key with no label counterpart.
    /// </summary>
    internal const string BuiltInValueLastVisitDate = "LastVisitDate";
  }
}
