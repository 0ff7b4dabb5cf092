/*
 * Immutable pair made of a configured field's type string, which is parsed later into a field
 * type, and its id.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderFieldXmlData
  {
    internal OrderFieldXmlData(string type, string id)
    {
      Type = type;
      Id = id;
    }

    internal string Type { get; private set; }

    internal string Id { get; private set; }
  }
}
