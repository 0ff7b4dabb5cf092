/*
 * A single name/value setting pair, with both strings matched case-sensitively by the factory.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderTileSettingsXmlData
  {
    public OrderTileSettingsXmlData(string type, string value)
    {
      Type = type;
      Value = value;
    }

    public string Type { get; set; }
    public string Value { get; set; }
  }
}
