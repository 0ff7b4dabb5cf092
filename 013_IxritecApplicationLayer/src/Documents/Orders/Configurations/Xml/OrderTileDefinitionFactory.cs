/*
 * Builds an OrderTileDefinition from parsed tile XML data, given as rows of fields that each carry
 * a type string and name/value setting pairs. GetTileDefinition walks the rows in order. For each
 * row it first works out the row settings and the row type, and then handles each field. A field's
 * settings depend on its row's type, and its type string is mapped to a builder type, for which
 * TileFieldBuilderFactory supplies a builder. Settings are found by name, and the first match
 * wins; unknown values fall back to defaults. The class holds no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  /// <summary>
  /// Stateless mapper from XML data objects to tile definitions; every helper is a pure lookup on
  /// its arguments.
  /// </summary>
  internal class OrderTileDefinitionFactory
  {
    /// <summary>
    /// Output rows keep the input order, and so do the fields within a row; a null row list or a
    /// row with null settings or fields throws from the foreach or the LINQ lookups.
    /// </summary>
    public OrderTileDefinition GetTileDefinition(List<OrderTileRowXmlData> orderTileRows)
    {
      var orderTileRowDefinitions = new List<OrderTileRowDefinition>();
      foreach (var orderTileRow in orderTileRows)
      {
        // Row type must be known before the field loop, because GetTileFieldSettings reads
        // horizontal alignment only for Standard rows.
        var orderTileRowSettings = GetTileRowSettings(orderTileRow.SettingsData);
        var rowType = GetRowType(orderTileRow.Type);
        var orderTileFieldDefinitions = new List<OrderTileFieldDefinition>();
        foreach (var orderTileField in orderTileRow.FieldsData)
        {
          // Field settings are parsed before the type check, so a malformed HideIfEmpty or
          // HideInContext value throws even for a field that is later dropped.
          var orderTileFieldSettings = GetTileFieldSettings(orderTileField.SettingsData, rowType);
          var builderType = GetBuilderType(orderTileField.Type);

          // Null means the type string matched no known constant (including a null or differently
          // cased string), and such a field is skipped without error.
          if (builderType != null)
          {
            var orderTileFieldBuilder = TileFieldBuilderFactory.GetFieldBuilder(builderType.Value);
            // A null builder also drops the field, so a row can end up with fewer fields than its
            // XML lists.
            if (orderTileFieldBuilder != null)
            {
              orderTileFieldDefinitions.Add(new OrderTileFieldDefinition(orderTileFieldBuilder, orderTileField.Id, orderTileFieldSettings));
            }
          }
        }

        // The row is added even when no fields survived, so an Empty row, or a row whose fields
        // were all unknown, still takes its place in the tile.
        orderTileRowDefinitions.Add(new OrderTileRowDefinition(orderTileFieldDefinitions, orderTileRowSettings, rowType));
      }

      return new OrderTileDefinition(orderTileRowDefinitions);
    }
    
    /// <summary>
    /// Exact, case-sensitive match on the constants in OrderTileXmlFieldTypes; for example
    /// "ExternalID" maps to ExternalId but "ExternalId" returns null. GeneralInfo is the one name
    /// that maps to a differently named builder type, GenInfo. Adding a new XML field type needs
    /// both a constant and a case here.
    /// </summary>
    private OrderTileFieldBuilderType? GetBuilderType(string type)
    {
      OrderTileFieldBuilderType? builderType = null;
      switch (type)
      {
        case OrderTileXmlFieldTypes.OrderNumber:
          builderType = OrderTileFieldBuilderType.OrderNumber;
          break;
        case OrderTileXmlFieldTypes.ExternalId:
          builderType = OrderTileFieldBuilderType.ExternalId;
          break;
        case OrderTileXmlFieldTypes.Status:
          builderType = OrderTileFieldBuilderType.Status;
          break;
        case OrderTileXmlFieldTypes.CustomerName:
          builderType = OrderTileFieldBuilderType.CustomerName;
          break;
        case OrderTileXmlFieldTypes.CustomerName2:
          builderType = OrderTileFieldBuilderType.CustomerName2;
          break;
        case OrderTileXmlFieldTypes.CustomerName3:
          builderType = OrderTileFieldBuilderType.CustomerName3;
          break;
        case OrderTileXmlFieldTypes.CustomerName4:
          builderType = OrderTileFieldBuilderType.CustomerName4;
          break;
        case OrderTileXmlFieldTypes.CustomerPhone:
          builderType = OrderTileFieldBuilderType.CustomerPhone;
          break;
        case OrderTileXmlFieldTypes.CustomerMobile:
          builderType = OrderTileFieldBuilderType.CustomerMobile;
          break;
        case OrderTileXmlFieldTypes.CustomerAddress:
          builderType = OrderTileFieldBuilderType.CustomerAddress;
          break;
        case OrderTileXmlFieldTypes.WholesalerName:
          builderType = OrderTileFieldBuilderType.WholesalerName;
          break;
        case OrderTileXmlFieldTypes.WholesalerAddress:
          builderType = OrderTileFieldBuilderType.WholesalerAddress;
          break;
        case OrderTileXmlFieldTypes.OrderType:
          builderType = OrderTileFieldBuilderType.OrderType;
          break;
        case OrderTileXmlFieldTypes.SalesTeam:
          builderType = OrderTileFieldBuilderType.SalesTeam;
          break;
        case OrderTileXmlFieldTypes.DeliveryDate:
          builderType = OrderTileFieldBuilderType.DeliveryDate;
          break;
        case OrderTileXmlFieldTypes.CreationDate:
          builderType = OrderTileFieldBuilderType.CreationDate;
          break;
        case OrderTileXmlFieldTypes.ItemCount:
          builderType = OrderTileFieldBuilderType.ItemCount;
          break;
        case OrderTileXmlFieldTypes.BillTo:
          builderType = OrderTileFieldBuilderType.BillTo;
          break;
        case OrderTileXmlFieldTypes.ShipTo:
          builderType = OrderTileFieldBuilderType.ShipTo;
          break;
        case OrderTileXmlFieldTypes.Payer:
          builderType = OrderTileFieldBuilderType.Payer;
          break;
        case OrderTileXmlFieldTypes.ValueWithoutTax:
          builderType = OrderTileFieldBuilderType.ValueWithoutTax;
          break;
        case OrderTileXmlFieldTypes.ValueWithTax:
          builderType = OrderTileFieldBuilderType.ValueWithTax;
          break;
        case OrderTileXmlFieldTypes.DeliveryNote:
          builderType = OrderTileFieldBuilderType.DeliveryNote;
          break;
        case OrderTileXmlFieldTypes.CustomerPONumber:
          builderType = OrderTileFieldBuilderType.CustomerPONumber;
          break;
        case OrderTileXmlFieldTypes.Codelist1:
          builderType = OrderTileFieldBuilderType.Codelist1;
          break;
        case OrderTileXmlFieldTypes.Codelist2:
          builderType = OrderTileFieldBuilderType.Codelist2;
          break;
        case OrderTileXmlFieldTypes.Codelist3:
          builderType = OrderTileFieldBuilderType.Codelist3;
          break;
        case OrderTileXmlFieldTypes.Codelist4:
          builderType = OrderTileFieldBuilderType.Codelist4;
          break;
        case OrderTileXmlFieldTypes.Codelist5:
          builderType = OrderTileFieldBuilderType.Codelist5;
          break;
        case OrderTileXmlFieldTypes.Codelist6:
          builderType = OrderTileFieldBuilderType.Codelist6;
          break;
        case OrderTileXmlFieldTypes.ReservedText:
          builderType = OrderTileFieldBuilderType.ReservedText;
          break;
        case OrderTileXmlFieldTypes.ReservedDecimal:
          builderType = OrderTileFieldBuilderType.ReservedDecimal;
          break;
        case OrderTileXmlFieldTypes.ReservedInteger:
          builderType = OrderTileFieldBuilderType.ReservedInteger;
          break;
        case OrderTileXmlFieldTypes.Note:
          builderType = OrderTileFieldBuilderType.Note;
          break;
        case OrderTileXmlFieldTypes.CommitmentAmount:
          builderType = OrderTileFieldBuilderType.CommitmentAmount;
          break;
        case OrderTileXmlFieldTypes.CommitmentNote:
          builderType = OrderTileFieldBuilderType.CommitmentNote;
          break;
        case OrderTileXmlFieldTypes.CommitmentBudget:
          builderType = OrderTileFieldBuilderType.CommitmentBudget;
          break;
        case OrderTileXmlFieldTypes.Statistic:
          builderType = OrderTileFieldBuilderType.Statistic;
          break;
        case OrderTileXmlFieldTypes.GeneralInfo:
          builderType = OrderTileFieldBuilderType.GenInfo;
          break;
      }

      return builderType;
    }

    /// <summary>
    /// A missing setting, "Medium", or any other text (such as "small") all give Medium; only the
    /// exact strings "Small" and "Large" change it.
    /// </summary>
    private OrderTileRowFontSize GetFontSize(OrderTileSettingsXmlData fontSizeSetting)
    {
      var fontSize = OrderTileRowFontSize.Medium;
      if (fontSizeSetting != null)
      {
        switch (fontSizeSetting.Value)
        {
          case "Small":
            fontSize = OrderTileRowFontSize.Small;
            break;
          case "Large":
            fontSize = OrderTileRowFontSize.Large;
            break;
        }
      }
      return fontSize;
    }
    
    /// <summary>
    /// Auto is kept for a missing setting and for any value other than exactly "Left" or "Right".
    /// </summary>
    private OrderTileFieldHorizontalAlignment GetHorizontalAlignment(OrderTileSettingsXmlData horizontalAlignmentSettings)
    {
      var horizontalAlignment = OrderTileFieldHorizontalAlignment.Auto;
      if (horizontalAlignmentSettings != null)
      {
        switch (horizontalAlignmentSettings.Value)
        {
          case "Left":
            horizontalAlignment = OrderTileFieldHorizontalAlignment.Left;
            break;
          case "Right":
            horizontalAlignment = OrderTileFieldHorizontalAlignment.Right;
            break;
        }
      }
      return horizontalAlignment;
    }
    
    /// <summary>
    /// Null, blank or unrecognized text gives Standard, so "header" in lower case produces a
    /// Standard row, not a Header row.
    /// </summary>
    private OrderTileRowType GetRowType(string type)
    {
      OrderTileRowType rowType = OrderTileRowType.Standard;
      if (!string.IsNullOrWhiteSpace(type))
      {
        switch (type)
        {
          case "Header":
            rowType = OrderTileRowType.Header;
            break;
          case "Title":
            rowType = OrderTileRowType.Title;
            break;
          case "Empty":
            rowType = OrderTileRowType.Empty;
            break;
        }
      }
      return rowType;
    }

    /// <summary>
    /// The default is '|' for a missing setting or unknown value; for example "Comma" gives ',' and
    /// "comma" gives '|'.
    /// </summary>
    private char GetSeparatorCharacter(OrderTileSettingsXmlData separatorSetting)
    {
      char separatorCharacter = '|';

      if (separatorSetting != null)
      {
        switch (separatorSetting.Value)
        {
          case "Space":
            separatorCharacter = ' ';
            break;
          case "Comma":
            separatorCharacter = ',';
            break;
          case "Slash":
            separatorCharacter = '/';
            break;
          case "Circle":
            separatorCharacter = '•';
            break;
        }
      }

      return separatorCharacter;
    }

    /// <summary>
    /// Both hide flags default to true when the setting is absent; when it is present, bool.Parse
    /// accepts "true" or "false" in any casing with surrounding whitespace, but throws
    /// FormatException on other text and ArgumentNullException on a null value.
    /// </summary>
    private OrderTileFieldSettings GetTileFieldSettings(List<OrderTileSettingsXmlData> settingsData, OrderTileRowType rowType)
    {
      // If the same setting type appears more than once, FirstOrDefault takes the first one and
      // ignores the rest.
      var hideIfEmptySetting = settingsData.FirstOrDefault(x => x.Type == "HideIfEmpty");
      var hideIfEmpty = true;
      if (hideIfEmptySetting != null)
      {
        hideIfEmpty = bool.Parse(hideIfEmptySetting.Value);
      }

      var hideInContextSetting = settingsData.FirstOrDefault(x => x.Type == "HideInContext");
      var hideInContext = true;
      if (hideInContextSetting != null)
      {
        hideInContext = bool.Parse(hideInContextSetting.Value);
      }

      var horizontalAlignment = OrderTileFieldHorizontalAlignment.Auto;
      // Header, Title and Empty rows always get Auto alignment, even when their fields carry a
      // HorizontalAlignment setting.
      if (rowType == OrderTileRowType.Standard)
      {
        var horizontalAlignmentSetting = settingsData.FirstOrDefault(x => x.Type == "HorizontalAlignment");
        horizontalAlignment = GetHorizontalAlignment(horizontalAlignmentSetting);
      }

      return new OrderTileFieldSettings(hideIfEmpty, hideInContext, horizontalAlignment);
    }

    /// <summary>
    /// Each FontStyle value is a separate setting pair and is tested on its own, so a row with
    /// FontStyle=Bold and FontStyle=Italic gets both flags true, while FontStyle=Underline sets
    /// none of them.
    /// </summary>
    private OrderTileRowSettings GetTileRowSettings(List<OrderTileSettingsXmlData> settingsData)
    {
      var fontSizeSetting = settingsData.FirstOrDefault(x => x.Type == "FontSize");
      var fontSize = GetFontSize(fontSizeSetting);

      // Only a pair whose value is exactly "Bold" counts, and a pair with any other FontStyle
      // value does not hide it.
      var boldSetting = settingsData.FirstOrDefault(x => x.Type == "FontStyle" && x.Value == "Bold");
      var isBoldStyle = boldSetting != null;

      var italicSetting = settingsData.FirstOrDefault(x => x.Type == "FontStyle" && x.Value == "Italic");
      var isItalicStyle = italicSetting != null;

      var condensedSetting = settingsData.FirstOrDefault(x => x.Type == "FontStyle" && x.Value == "Condensed");
      var isCondensedStyle = condensedSetting != null;
      
      var showLabelSetting = settingsData.FirstOrDefault(x => x.Type == "ShowLabel");
      // Labels are off unless a ShowLabel setting parses to true; an unparsable value throws
      // instead of falling back.
      var showLabel = false;
      if (showLabelSetting != null)
      {
        showLabel = bool.Parse(showLabelSetting.Value);
      }

      var separatorSetting = settingsData.FirstOrDefault(x => x.Type == "Separator");
      var separatorCharacter = GetSeparatorCharacter(separatorSetting);
      
      return new OrderTileRowSettings(fontSize, isBoldStyle, isItalicStyle, isCondensedStyle, showLabel, separatorCharacter);
    }
  }
}
