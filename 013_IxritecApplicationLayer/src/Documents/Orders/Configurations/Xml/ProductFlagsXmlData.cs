/*
 * Holds a product flag's id and color, both settable later, and a built-in flag fixed at
 * construction.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  public class ProductFlagsXmlData
  {
    public ProductFlagsXmlData(string id, string color, bool isBuiltIn)
    {
      Id = id;
      Color = color;
      IsBuiltIn = isBuiltIn;
    }

    public string Id { get; set; }

    public string Color { get; set; }

    public bool IsBuiltIn { get; private set; }
  }
}
