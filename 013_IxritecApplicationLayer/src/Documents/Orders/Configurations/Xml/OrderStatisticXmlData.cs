/*
 * Raw statistic entry whose XmlData is parsed as a built-in statistic type when IsBuiltIn is set,
 * and otherwise passed to the customization.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderStatisticXmlData
  {
    internal OrderStatisticXmlData(string xmlData, bool isBuiltIn)
    {
      XmlData = xmlData;
      IsBuiltIn = isBuiltIn;
    }

    internal string XmlData { get; private set; }

    internal bool IsBuiltIn { get; private set; }
  }
}
