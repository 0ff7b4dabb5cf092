/*
 * Immutable value and parameter pair for an order filter, in a public type whose members are
 * internal.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  public class OrderFilterXmlData
  {
    internal OrderFilterXmlData(string value, string parameter)
    {
      Value = value;
      Parameter = parameter;
    }

    internal string Value { get; private set; }

    internal string Parameter { get; private set; }
  }
}
