/*
 * Implements IOrderCustomization by looking up custom data in the business-layer order's custom
 * extensions and wrapping it in application-layer objects. Product-level lookups go through
 * GetCustomProductData for the product's BlProduct, while statistics are looked up by extension
 * id. Each call queries the extensions afresh. Methods that build a wrapper return null when the
 * extensions return null.
 */
using System.Collections.Generic;
using System.Globalization;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations
{
  internal class OrderCustomization : IOrderCustomization
  {
    private readonly Order _order;

    public OrderCustomization(Order order)
    {
      _order = order;
    }

    /// <summary>
    /// The flag's text and active state come from the extension, but its color is the one passed
    /// in.
    /// </summary>
    public OrderProductCustomFlag GetCustomProductFlag(OrderProduct product, string id, string color, CultureInfo cultureInfo)
    {
      OrderProductCustomFlag result = null;
      var productFlag = _order.BlOrder.GetCustomOrderExtensions().GetCustomProductData(product.BlProduct).GetCustomFlag(id);

      if (productFlag != null)
      {
        result = new OrderProductCustomFlag(productFlag.Text, productFlag.IsActive, color);
      }

      return result;
    }

    /// <summary>
    /// A null Value gives a numeric statistic of zero. Otherwise the value is parsed with the
    /// invariant culture and NumberStyles.Any, so "1,234.5" becomes 1234.5. A value that does not
    /// parse, such as "abc", becomes a string-valued statistic that keeps the raw text.
    /// </summary>
    public CustomOrderStatistic GetCustomStatistic(string extensionId, CultureInfo cultureInfo)
    {
      CustomOrderStatistic result = null;
      var statickticInfo = _order.BlOrder.GetCustomOrderExtensions().GetCustomStatistics(extensionId);

      if (statickticInfo != null)
      {
        if (statickticInfo.Value == null)
        {
          result = new CustomOrderStatistic(statickticInfo.Text, decimal.Zero);
        }
        else
        {
          decimal quantity;
          if (decimal.TryParse(statickticInfo.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out quantity))
          {
            result = new CustomOrderStatistic(statickticInfo.Text, quantity);
          }
          else
          {
            result = new CustomOrderStatistic(statickticInfo.Text, OrderStatisticValueType.String, statickticInfo.Value);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// The additional info is looked up by id and the optional order item internal id, then wrapped
    /// together with the given properties.
    /// </summary>
    public CustomOrderProductAdditionalInfo GetCustomProductAdditionalInfo(OrderProduct orderProduct, int? orderItemInteralId, string id, ProductAdditionalInfoProperties additionalInfoProperties, CultureInfo cultureInfo)
    {
      CustomOrderProductAdditionalInfo customOrderProductAdditionalInfo = null;
      var customAdditionalInfo = _order.BlOrder.GetCustomOrderExtensions().GetCustomProductData(orderProduct.BlProduct).GetCustomAdditionalInfo(id, orderItemInteralId);
      if (customAdditionalInfo != null)
      {
        customOrderProductAdditionalInfo = new CustomOrderProductAdditionalInfo(customAdditionalInfo, additionalInfoProperties);
      }

      return customOrderProductAdditionalInfo;
    }

    /// <summary>
    /// The formatter's GetValueForPrice method is handed over as a delegate for the extension to
    /// format with.
    /// </summary>
    public string GetCustomProductBasePriceValue(OrderProduct orderProduct, IBasePriceFormater basePriceFormater, CultureInfo cultureInfo)
    {
      return _order.BlOrder.GetCustomOrderExtensions().GetCustomProductData(orderProduct.BlProduct).GetCustomBasePriceValue(basePriceFormater.GetValueForPrice);
    }

    public string GetCustomProductBasePriceLabel(OrderProduct orderProduct, CultureInfo cultureInfo)
    {
      return _order.BlOrder.GetCustomOrderExtensions().GetCustomProductData(orderProduct.BlProduct).GetCustomBasePriceLabel();
    }

    public IEnumerable<CustomBasePriceDepends> GetBasePriceDepends(OrderProduct orderProduct)
    {
      return _order.BlOrder.GetCustomOrderExtensions().GetCustomProductData(orderProduct.BlProduct).GetBasePriceDepends();
    }
  }
}
