/*
 * Immutable sorting entry holding an identifier and a flag that tells built-in sortings apart from
 * custom ones.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderSortingXmlData
  {
    internal OrderSortingXmlData(string identifier, bool isBuiltIn)
    {
      Identifier = identifier;
      IsBuiltIn = isBuiltIn;
    }

    internal string Identifier { get; private set; }

    internal bool IsBuiltIn { get; private set; }
  }
}
