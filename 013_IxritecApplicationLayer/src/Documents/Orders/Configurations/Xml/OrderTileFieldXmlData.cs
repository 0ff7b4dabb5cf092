/*
 * Carries one parsed tile field: its setting pairs, with its type and id passed on to the base
 * class.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderTileFieldXmlData : OrderFieldXmlData
  {
    public OrderTileFieldXmlData(List<OrderTileSettingsXmlData> settingsData, string type, string id)
      : base(type, id)
    {
      SettingsData = settingsData;
    }

    public List<OrderTileSettingsXmlData> SettingsData { get; set; }
  }
}
