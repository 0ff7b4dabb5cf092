/*
 * Keeps product-information XML as a raw string, along with whether it is built in.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class ProductInformationXmlData
  {
    internal ProductInformationXmlData(string xmlData, bool isBuiltIn)
    {
      XmlData = xmlData;
      IsBuiltIn = isBuiltIn;
    }

    internal string XmlData { get; private set; }

    internal bool IsBuiltIn { get; private set; }
  }
}
