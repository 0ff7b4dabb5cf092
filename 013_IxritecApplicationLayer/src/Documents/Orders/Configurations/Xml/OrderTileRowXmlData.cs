/*
 * Holds one parsed tile row: its setting pairs, its ordered fields, and its row type text, which
 * unknown or blank values turn into a Standard row.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderTileRowXmlData
  {
    public OrderTileRowXmlData(List<OrderTileSettingsXmlData> settingsData, List<OrderTileFieldXmlData> fieldsData, string type)
    {
      SettingsData = settingsData;
      FieldsData = fieldsData;
      Type = type;
    }

    public List<OrderTileFieldXmlData> FieldsData { get; set; }

    public List<OrderTileSettingsXmlData> SettingsData { get; set; }

    public string Type { get; set; }
  }
}
