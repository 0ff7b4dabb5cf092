/*
 * Read-only display properties for a product additional-info entry, compared by value across all
 * four properties.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  public class ProductAdditionalInfoProperties
  {
    internal ProductAdditionalInfoProperties(bool showInList, bool outlined, string color, string textColor)
    {
      ShowInList = showInList;
      Color = color;
      Outlined = outlined;
      TextColor = textColor;
    }

    public bool ShowInList { get; }

    public string Color { get; }

    public string TextColor { get; }

    public bool Outlined { get; }
    
    public override bool Equals(object obj)
    {
      // For any argument that is not this type (including null), the result stays the
      // reference-equality answer from object.Equals.
      var result = base.Equals(obj);
      if (obj is ProductAdditionalInfoProperties v)
      {
        // String properties use ordinal, case-sensitive comparison, so "Red" and "red" differ.
        result = Outlined == v.Outlined && Color == v.Color && TextColor == v.TextColor && ShowInList == v.ShowInList;
      }

      return result;
    }
  }
}
