/*
 * Names the field type strings accepted in tile XML. OrderTileDefinitionFactory compares each
 * field's type text to these with exact, case-sensitive equality, and text that matches none of
 * them drops the field.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  /// <summary>
  /// A constant here has no effect by itself; GetBuilderType also needs a case that maps it to a
  /// builder type.
  /// </summary>
  internal class OrderTileXmlFieldTypes
  {
    internal const string BillTo = "BillTo";

    internal const string Codelist1 = "Codelist1";

    internal const string Codelist2 = "Codelist2";

    internal const string Codelist3 = "Codelist3";

    internal const string Codelist4 = "Codelist4";

    internal const string Codelist5 = "Codelist5";

    internal const string Codelist6 = "Codelist6";

    internal const string CommitmentAmount = "CommitmentAmount";

    internal const string CommitmentBudget = "CommitmentBudget";

    internal const string CommitmentNote = "CommitmentNote";

    internal const string CreationDate = "CreationDate";

    internal const string CustomerAddress = "CustomerAddress";
    internal const string CustomerName = "CustomerName";
    internal const string CustomerName2 = "CustomerName2";
    internal const string CustomerName3 = "CustomerName3";
    internal const string CustomerName4 = "CustomerName4";

    internal const string CustomerPhone = "CustomerPhone";
    
    internal const string CustomerMobile = "CustomerMobile";

    internal const string CustomerPONumber = "CustomerPONumber";

    internal const string DeliveryDate = "DeliveryDate";

    internal const string DeliveryNote = "DeliveryNote";

    /// <summary>
    /// The XML text ends in a capital D, so only "ExternalID" is recognized.
    /// </summary>
    internal const string ExternalId = "ExternalID";

    /// <summary>
    /// The factory maps this one to the builder type GenInfo, not to a member named GeneralInfo.
    /// </summary>
    internal const string GeneralInfo = "GeneralInfo";

    internal const string ItemCount = "ItemCount";

    internal const string Note = "Note";

    internal const string OrderNumber = "OrderNumber";

    internal const string OrderType = "OrderType";

    internal const string Payer = "Payer";

    internal const string ReservedDecimal = "ReservedDecimal";

    internal const string ReservedInteger = "ReservedInteger";

    internal const string ReservedText = "ReservedText";

    internal const string SalesTeam = "SalesTeam";

    internal const string ShipTo = "ShipTo";

    internal const string Statistic = "Statistic";

    internal const string Status = "Status";

    internal const string ValueWithoutTax = "ValueWithoutTax";

    internal const string ValueWithTax = "ValueWithTax";

    internal const string WholesalerAddress = "WholesalerAddress";

    internal const string WholesalerName = "WholesalerName";
  }
}
