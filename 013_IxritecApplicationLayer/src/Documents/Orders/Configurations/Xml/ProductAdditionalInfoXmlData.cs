/*
 * Links an additional-info identification and its built-in flag to a set of display properties,
 * which cannot be replaced after construction.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class  ProductAdditionalInfoXmlData
  {
    internal ProductAdditionalInfoXmlData(string identification, bool isBuiltIn, ProductAdditionalInfoProperties additionalInfoProperties)
    {
      Identification = identification;
      IsBuiltIn = isBuiltIn;
      AdditionalProperties = additionalInfoProperties;
    }
    
    internal string Identification { get; private set; }

    internal bool IsBuiltIn { get; private set; }
    
    internal ProductAdditionalInfoProperties AdditionalProperties { get; }
  }
}
