/*
 * Turns an order's configuration XML into tile rows, statistics, product information, header and
 * item field groups, and the product list item configuration. Each public method does its work
 * inside CustomTaskScheduler.Schedule. Each one first ensures an XmlConfigurationParser exists,
 * built from the order's actual and default configuration XML. It then reads the raw values it
 * needs into an instance cache and maps them to presentable objects. Tile definitions are cached
 * statically across instances, keyed by order type, with one extra static slot for orders without
 * a type. A failure in one statistic, product information entry or field group is logged as a
 * warning, and that entry is left out while the rest are still returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;


namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations
{
  internal class OrderConfiguration
  {
    /// <summary>
    /// Shared by every instance and keyed by the order type's CodelistItemInternalId. Entries are
    /// filled only by GetTileRowsAsync and removed only by ClearTilesCache.
    /// </summary>
    private static readonly Dictionary<int, OrderTileDefinition> LoadedTileDefinitionsDictionary = new Dictionary<int, OrderTileDefinition>();
    private readonly Order _order;
    private readonly IXmlDocumentFactory _xmlDocumentFactory;
    private readonly IOrderCustomization _orderCustomization;
    /// <summary>
    /// Stays null until InitXmlConfigurationParserIfNecessary runs, so the XmlConfigurationParser
    /// property also returns null before that.
    /// </summary>
    private XmlConfigurationParser _xmlConfigurationParser;
    /// <summary>
    /// These raw lists act as per-instance caches, and an empty list means not yet read. A
    /// configuration that really yields no entries is therefore parsed again on every call.
    /// </summary>
    private List<OrderStatisticXmlData> _rawOrderStatisticsValues;
    private List<ProductInformationXmlData> _rawProductInformationValues;
    private List<OrderGroupFieldXmlData> _rawHeaderGroupFieldValues;
    private List<OrderGroupFieldXmlData> _rawItemGroupFieldValues;
    /// <summary>
    /// Null means not yet read, which ReadProductListItemsConfigurationValues uses as its load
    /// trigger.
    /// </summary>
    private OrderProductListItemConfiguration _orderProductListItemConfiguration;
    /// <summary>
    /// Tile definition for orders whose type has no Type, kept apart from the keyed dictionary.
    /// </summary>
    private static OrderTileDefinition DefaultTileDefinition;

    internal OrderConfiguration(Order order)
      : this(order, new XmlDocumentFactory(), new OrderCustomization(order))
    {

    }

    /// <summary>
    /// The Read* methods rely on the raw lists starting out empty here, since they treat an empty
    /// list as not yet loaded.
    /// </summary>
    internal OrderConfiguration(Order order, IXmlDocumentFactory xmlDocumentFactory, IOrderCustomization orderCustomization)
    {
      _order = order;
      _xmlDocumentFactory = xmlDocumentFactory;
      _orderCustomization = orderCustomization;
      _rawOrderStatisticsValues = new List<OrderStatisticXmlData>();
      _rawProductInformationValues = new List<ProductInformationXmlData>();
      _rawHeaderGroupFieldValues = new List<OrderGroupFieldXmlData>();
      _rawItemGroupFieldValues = new List<OrderGroupFieldXmlData>();
    }
    #region Public

    /// <summary>
    /// Resolves the tile definition for the order's type, building it from the XML on a cache miss,
    /// and then asks it for rows for this order and the given contexts. For example, the first
    /// order of type id 7 builds the definition from its own XML and stores it under 7. Later
    /// orders of type 7 reuse that definition without reading their own XML.
    /// </summary>
    internal async Task<CollectionPresenter<OrderTileRow>> GetTileRowsAsync(List<FinalOrderKnownContext> knownContexts)
    {
      var orderTypeST = await _order.GetTypeAsync();
      OrderTileDefinition tileDefinition = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        // A null Type selects the default slot instead of the keyed dictionary.
        if (orderTypeST.Type != null)
        {
          if (LoadedTileDefinitionsDictionary.ContainsKey(orderTypeST.Type.CodelistItemInternalId))
          {
            tileDefinition = LoadedTileDefinitionsDictionary[orderTypeST.Type.CodelistItemInternalId];
          }
        }
        else
        {
          tileDefinition = DefaultTileDefinition;
        }

        // Null here means a miss in whichever cache slot applied, so the definition is built from
        // this order's XML.
        if (tileDefinition == null)
        {
          InitXmlConfigurationParserIfNecessary();
          var rawTileRows = XmlConfigurationParser.GetOrderTileRowsValues();
          var tileDefinitionFactory = new OrderTileDefinitionFactory();
          tileDefinition = tileDefinitionFactory.GetTileDefinition(rawTileRows);

          if (orderTypeST.Type != null)
          {
            // Add is reached only after ContainsKey returned false for this same id earlier in the
            // callback.
            LoadedTileDefinitionsDictionary.Add(orderTypeST.Type.CodelistItemInternalId, tileDefinition);
          }
          else
          {
            DefaultTileDefinition = tileDefinition;
          }
        }
      });

      // The rows are produced outside the scheduled block, awaiting the definition's own async
      // method.
      return new CollectionPresenter<OrderTileRow>(
        await tileDefinition.GetTileRowsAsync(_order, knownContexts));
    }

    /// <summary>
    /// Each raw entry becomes either a built-in statistic parsed from its XML data or a custom one
    /// supplied by the order customization with the given culture. Entries that come back null are
    /// dropped, and the rest keep their configuration order.
    /// </summary>
    internal async Task<CollectionPresenter<OrderStatistic>> GetOrderStatisticsAsync(CultureInfo cultureInfo)
    {
      List<OrderStatistic> result = null;

      await CustomTaskScheduler.Schedule(() =>
      {
        InitXmlConfigurationParserIfNecessary();
        ReadOrderStatisticsValues();

        // The cast gives both branches of the conditional the common type OrderStatistic.
        result = (from x in _rawOrderStatisticsValues
                  select x.IsBuiltIn ? GetBuiltInOrderStatistic(x.XmlData) : (OrderStatistic)GetCustomOrderStatistic(x.XmlData, cultureInfo)
            into rawOrderStatistic
                  where rawOrderStatistic != null
                  select rawOrderStatistic)
            .ToList();
      });

      return new CollectionPresenter<OrderStatistic>(result);
    }

    /// <summary>
    /// Every raw entry can expand to zero or more product information items, and all of them are
    /// flattened into one list in configuration order. Entries that fail to parse contribute
    /// nothing.
    /// </summary>
    internal async Task<CollectionPresenter<OrderProductInformation>> GetOrderProductInformation(IProductInformationData productInformationData)
    {
      var productInformation = new List<OrderProductInformation>();

      await CustomTaskScheduler.Schedule(() =>
      {
        InitXmlConfigurationParserIfNecessary();
        ReadProductInformationValues();

        foreach (var rawProductInfo in _rawProductInformationValues)
        {
          var newProductInfo = GetBuildInProductInformation(rawProductInfo.XmlData, productInformationData);
          productInformation.AddRange(newProductInfo);
        }
      });

      return new CollectionPresenter<OrderProductInformation>(productInformation);
    }

    /// <summary>
    /// For each configured header group, each field type string is parsed and asked for a field
    /// bound to this order. Unknown types and null fields are skipped, and groups with no fields
    /// left are omitted. An exception inside a group logs a warning and drops only that group.
    /// </summary>
    internal async Task<FieldsPresenter> GetAvailableOrderFieldsAsync(bool readOnly = false)
    {
      var groups = new List<FieldGroup>();
      await CustomTaskScheduler.Schedule(() =>
      {
        InitXmlConfigurationParserIfNecessary();
        ReadHeaderGroupFieldValues();

        for (int i = 0; i < _rawHeaderGroupFieldValues.Count; i++)
        {
          try
          {
            var fields = new List<FieldBase>();

            foreach (var field in _rawHeaderGroupFieldValues[i].Fields)
            {
              var orderFieldType = Fields.ConfigurationOrderFieldType.Parse(field.Type);

              if (orderFieldType == null)
              {
                continue;
              }

              var fieldBase = orderFieldType.GetField(field.Id, _order, readOnly);

              if (fieldBase == null)
              {
                continue;
              }

              fields.Add(fieldBase);
            }

            if (fields.Any())
            {
              groups.Add(new FieldGroup(
                _rawHeaderGroupFieldValues[i].GroupName,
                new CollectionPresenter<FieldBase>(fields)));
            }
          }
          catch (Exception ex)
          {
            ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
          }
        }
      });

      FieldsPresenter fields2;
      // A draft order gets a presenter tied to the draft, while any other order gets a plain
      // FieldsPresenter.
      if (_order is EditableOrderDraft)
      {
        fields2 = new EditableOrderDraftFieldsPresenter(new CollectionPresenter<FieldGroup>(groups), (EditableOrderDraft)_order);
      }
      else
      {
        fields2 = new FieldsPresenter(new CollectionPresenter<FieldGroup>(groups));
      }

      return fields2;
    }
    
    /// <summary>
    /// Fields are read-only exactly when the item's type is Rejected, and otherwise editable.
    /// </summary>
    internal async Task<EditableFieldsPresenter> GetAvailableOrderItemFieldsAsync(
      EditableOrderItem editableOrderItem)
    {
      var availableFieldGroups = await GetAvailableOrderItemFieldGroupsAsync(
        (typeId, type) => type.GetField(typeId, editableOrderItem, editableOrderItem.ItemType.Type == OrderItemType.Rejected));
      var orderFieldsPresenters = new CollectionPresenter<FieldGroup>(availableFieldGroups);

      return new EditableOrderItemFieldsPresenter(orderFieldsPresenters, editableOrderItem);
    }

    /// <summary>
    /// Same field groups as the editable overload, but every field is requested with read-only
    /// true.
    /// </summary>
    internal async Task<FieldsPresenter> GetAvailableOrderItemFieldsAsReadOnlyAsync(
      EditableOrderItem editableOrderItem)
    {
      var availableFieldGroups = await GetAvailableOrderItemFieldGroupsAsync(
        (typeId, type) => type.GetField(typeId, editableOrderItem, true));
      var orderFieldsPresenters = new CollectionPresenter<FieldGroup>(availableFieldGroups);
      return new FieldsPresenter(orderFieldsPresenters);
    }

    /// <summary>
    /// Uses the GetField overload that takes a ReadOnlyOrderItem and passes no read-only flag.
    /// </summary>
    internal async Task<FieldsPresenter> GetAvailableOrderItemFieldsAsync(
      ReadOnlyOrderItem readOnlyOrderItem)
    {
      var availableFieldGroups = await GetAvailableOrderItemFieldGroupsAsync(
        (typeId, type) => type.GetField(typeId, readOnlyOrderItem));
      var orderFieldsPresenters = new CollectionPresenter<FieldGroup>(availableFieldGroups);
      return new FieldsPresenter(orderFieldsPresenters);
    }

    /// <summary>
    /// Only the keyed dictionary is emptied; DefaultTileDefinition is left as it is.
    /// </summary>
    internal static void ClearTilesCache()
    {
      LoadedTileDefinitionsDictionary.Clear();
    }

    /// <summary>
    /// The configuration is read from the parser once and then returned from the instance field on
    /// later calls.
    /// </summary>
    internal async Task<OrderProductListItemConfiguration> GetProductListItemConfigurationAsync()
    {
      OrderProductListItemConfiguration result = null;

      await CustomTaskScheduler.Schedule(() =>
      {
        InitXmlConfigurationParserIfNecessary();
        ReadProductListItemsConfigurationValues();
        result = _orderProductListItemConfiguration;
      });

      return result;
    }

    #endregion

    #region Protected

    protected DalleZo.Core.Implementations.Logging.Logger Logger
    {
      get
      {
        return ApplicationSessionContext.Instance.Logger;
      }
    }

    /// <summary>
    /// Returns null until InitXmlConfigurationParserIfNecessary has run.
    /// </summary>
    protected XmlConfigurationParser XmlConfigurationParser
    {
      get
      {
        return _xmlConfigurationParser;
      }
    }

    protected IOrderCustomization OrderCustomization
    {
      get
      {
        return _orderCustomization;
      }
    }

    #endregion

    #region Private

    /// <summary>
    /// Every scheduled callback calls this before any Read* method, because those read through the
    /// parser. Both XML documents are passed on, the actual one together with the default one.
    /// </summary>
    protected void InitXmlConfigurationParserIfNecessary()
    {
      if (XmlConfigurationParserNotInitialized())
      {
        IXmlDocument actualConfiguration = _xmlDocumentFactory.Create(_order.BlOrder.ActualConfigurationXml);
        IXmlDocument defaultConfiguration = _xmlDocumentFactory.Create(_order.BlOrder.DefaultConfigurationXml);
        _xmlConfigurationParser = new XmlConfigurationParser(actualConfiguration, defaultConfiguration);
      }
    }

    /// <summary>
    /// Reads only while the list is empty, which is the state the constructor leaves it in.
    /// </summary>
    private void ReadProductInformationValues()
    {
      if (_rawProductInformationValues.Count == 0)
      {
        _rawProductInformationValues = XmlConfigurationParser.GetProductInformationValues();
      }
    }

    /// <summary>
    /// Returns an empty list when the type string does not parse or the lookup throws, so the
    /// caller's AddRange adds nothing.
    /// </summary>
    private IEnumerable<BuildInOrderProductInformation> GetBuildInProductInformation(string rawBuiltInProductInformationValue, IProductInformationData productInformationData)
    {
      var productInfo = new List<BuildInOrderProductInformation>();
      try
      {
        var productInformationType = OrderProductInformationType.Parse(rawBuiltInProductInformationValue);

        if (productInformationType != null)
        {
          productInfo.AddRange(productInformationType.GetProductInformation(productInformationData));
        }
      }
      catch (Exception ex)
      {
        ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
      }

      return productInfo;
    }

    private bool XmlConfigurationParserNotInitialized()
    {
      return _xmlConfigurationParser == null;
    }

    private void ReadOrderStatisticsValues()
    {
      if (_rawOrderStatisticsValues.Count == 0)
      {
        // Uses the field directly, so the parser must already have been created by the caller.
        _rawOrderStatisticsValues = _xmlConfigurationParser.GetOrderStatisticsValues();
      }
    }

    /// <summary>
    /// Returns null both when the customization has no statistic for the value and when it throws.
    /// In either case GetOrderStatisticsAsync then filters the entry out.
    /// </summary>
    private CustomOrderStatistic GetCustomOrderStatistic(string rawCustomOrderStatisticValue, CultureInfo cultureInfo)
    {
      CustomOrderStatistic result = null;
      try
      {
        var customProductInformation = _orderCustomization.GetCustomStatistic(rawCustomOrderStatisticValue, cultureInfo);

        if (customProductInformation != null)
        {
          result = customProductInformation;
        }
      }
      catch (Exception ex)
      {
        ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
      }

      return result;
    }

    /// <summary>
    /// Returns null for an unparsed type string. Exceptions from GetOrderStatistic are not caught
    /// in this method.
    /// </summary>
    private BuildInOrderStatistic GetBuiltInOrderStatistic(string rawBuildInOrderStatisticValue)
    {
      var builtInOrderStatisticType = OrderStatisticType.Parse(rawBuildInOrderStatisticValue);
      BuildInOrderStatistic orderStatistic = null;

      if (builtInOrderStatisticType != null)
      {
        orderStatistic = builtInOrderStatisticType.GetOrderStatistic(_order);
      }

      return orderStatistic;
    }

    private void ReadHeaderGroupFieldValues()
    {
      if (_rawHeaderGroupFieldValues.Count == 0)
      {
        _rawHeaderGroupFieldValues = XmlConfigurationParser.GetHeaderGroupFieldValues();
      }
    }

    private void ReadItemGroupFieldValues()
    {
      if (_rawItemGroupFieldValues.Count == 0)
      {
        // Item groups come from GetHeaderItemGroupFieldValues.
        _rawItemGroupFieldValues = XmlConfigurationParser.GetHeaderItemGroupFieldValues();
      }
    }

    /// <summary>
    /// Shared by the three item field overloads, where getField carries each overload's own
    /// GetField call. allFields spans all groups, so a field that equals one added in an earlier
    /// group is kept only in that first group. For example, groups A with x,y and B with y,z give A
    /// with x,y and B with z. Fields recorded before an exception in a group stay recorded, so
    /// later groups still skip them.
    /// </summary>
    private async Task<List<FieldGroup>> GetAvailableOrderItemFieldGroupsAsync(
      Func<string, Fields.ConfigurationOrderItemFieldType, FieldBase> getField)
    {
      var orderItemFieldsPresenters = new List<FieldGroup>();
      var allFields = new List<FieldBase>();

      await CustomTaskScheduler.Schedule(() =>
      {
        InitXmlConfigurationParserIfNecessary();
        ReadItemGroupFieldValues();

        for (int i = 0; i < _rawItemGroupFieldValues.Count; i++)
        {
          try
          {
            var fields = new List<FieldBase>();

            foreach (var field in _rawItemGroupFieldValues[i].Fields)
            {
              var orderFieldType = Fields.ConfigurationOrderItemFieldType.Parse(field.Type);

              if (orderFieldType == null)
              {
                continue;
              }

              var fieldBase = getField(field.Id, orderFieldType);

              if (fieldBase == null 
                || allFields.Contains(fieldBase))
              {
                continue;
              }
              
              allFields.Add(fieldBase);
              fields.Add(fieldBase);
            }

            if (fields.Any())
            {
              orderItemFieldsPresenters.Add(new FieldGroup(
                _rawItemGroupFieldValues[i].GroupName,
                new CollectionPresenter<FieldBase>(fields)));
            }
          }
          catch (Exception ex)
          {
            ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
          }
        }
      });

      return orderItemFieldsPresenters;
    }
    
    /// <summary>
    /// Null means not yet loaded, so the parser is asked only once per instance.
    /// </summary>
    private void ReadProductListItemsConfigurationValues()
    {
      if (_orderProductListItemConfiguration == null)
      {
        _orderProductListItemConfiguration = XmlConfigurationParser.GetOrderListItemConfiguration();
      }
    }
    
    #endregion
  }
}
