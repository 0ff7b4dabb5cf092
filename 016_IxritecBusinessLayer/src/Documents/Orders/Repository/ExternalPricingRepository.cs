/*
 * Tracks and drives an external price recalculation for one order draft. The mode comes lazily
 * from the draft's order configuration. The pricing implementation is resolved once: a calculator
 * class named by an XML element in the Config table is preferred, found by reflection in the
 * calculator interface's assembly, and the business-layer-wide instance is the fallback.
 * CheckExternalPricingState folds the mode, the draft's edit flag, availability and the
 * running/canceling flags into one state. Start runs the recalculation synchronously and then
 * reports the result and error message to the draft; Cancel sets a flag and asks the
 * implementation to stop, and a canceled run is reported as failed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
  /// <summary>
  /// Represents the external pricing repository
  /// </summary>
  internal class ExternalPricingRepository
  {
    private const string ExternalPricingConfigurationName = "ExternalPricing";
    private readonly OrderDraft _orderDraft;
    /// <summary>
    /// Nullable so that the mode is read from configuration only on the first access of
    /// ExternalPricingMode.
    /// </summary>
    private ExternalPricingMode? _externalPricingMode;
    private bool _externalPricingRunning;
    private bool _externalPricingCanceling;
    private bool _recalculateResult;
    private string _recalculateErrorMessage;
    private ExternalPricingState _externalPricingState = ExternalPricingState.Off;
    /// <summary>
    /// DllState fills this cache on its first read. CheckExternalPricingState overwrites it on
    /// every call where the mode is not Off and the draft is open for edit.
    /// </summary>
    private ExternalPricingAvailabiltyState? _dllState;
    /// <summary>
    /// Cached once GetExternalPricing obtains a non-null implementation, so a configuration-built
    /// calculator is created at most once per repository.
    /// </summary>
    private IExternalPricing _externalPricing;

    internal ExternalPricingRepository(OrderDraft orderDraft)
    {
      _orderDraft = orderDraft;
    }

    internal ExternalPricingAvailabiltyState DllState
    {
      get
      {
        if (!_dllState.HasValue)
        {
          var ep = GetExternalPricing();
          _dllState = ep.ExternalPricingAvailablity();
        }

        return _dllState.Value;
      }
    }

    internal ExternalPricingMode ExternalPricingMode
    {
      get
      {
        if (!_externalPricingMode.HasValue)
        {
          // ExternalPricing is configured in OrderType GenInfo configuration.
          _externalPricingMode = _orderDraft.OrderConfigurationRepository.Value.GetExternalPricingMode();
        }

        return _externalPricingMode.Value;
      }
    }

    internal ExternalPricingState CheckExternalPricingState()
    {
      if (ExternalPricingMode.Equals(ExternalPricingMode.Off) ||
          !_orderDraft.OpenEdit)
      {
        _externalPricingState = ExternalPricingState.Off;
      }
      else
      {
        var ep = GetExternalPricing();
        _dllState = ep.ExternalPricingAvailablity();

        // This is the default for any availability other than Available or
        // FunctionalityUnavailable, so such values show as a DLL error.
        _externalPricingState = ExternalPricingState.ErrorDll;

        switch (_dllState)
        {
          case ExternalPricingAvailabiltyState.Available:
            // Canceling is tested before running because both flags are true while a cancel
            // request is pending.
            if (_externalPricingCanceling)
            {
              _externalPricingState = ExternalPricingState.Canceling;
            }
            else if (_externalPricingRunning)
            {
              _externalPricingState = ExternalPricingState.Running;
            }
            else
            {
              _externalPricingState = ExternalPricingState.Ready;
            }
            break;
          case ExternalPricingAvailabiltyState.FunctionalityUnavailable:
            _externalPricingState = ExternalPricingState.FunctionalityUnavailable;
            break;
        }
      }

      return _externalPricingState;
    }

    internal void Start()
    {
      // Set before the recalculation so that a Cancel call during the run passes its running
      // check; RecalculateExternalPricing clears the flag again at the end.
      _externalPricingRunning = true;
      RecalculateExternalPricing();
      var externalPricingFinishedEventArgs = new NotifyExternalPricingFinishedEventArgs(_recalculateResult, _recalculateErrorMessage);
      // The draft is notified even when the implementation was not Available; the result is then
      // false and the message empty.
      _orderDraft.FinishExternalPricing(externalPricingFinishedEventArgs);
    }

    internal void Cancel()
    {
      // Ignores cancel requests when nothing is running, and ignores repeated requests for the
      // same run.
      if (_externalPricingRunning && !_externalPricingCanceling)
      {
        _externalPricingCanceling = true;

        // Cancel External Pricing if needed
        if (DllState == ExternalPricingAvailabiltyState.Available)
        {
          GetExternalPricing().CancelRecalculation();
        }
      }
    }

    private void RecalculateExternalPricing()
    {
      // Lets pending common pricing operations finish before the external recalculation works on
      // the temporary order.
      _orderDraft.CommonPricingRepository.WaitUntilAllOperationsFinish();
      _recalculateResult = false;
      _recalculateErrorMessage = string.Empty;
      // Clearing the flag here discards a Cancel that arrived while waiting above, because Start
      // had already set the running flag.
      _externalPricingCanceling = false;

      // Call External Pricing method to update ExternalPricingData Table
      if (DllState == ExternalPricingAvailabiltyState.Available)
      {
        var ep = GetExternalPricing();
        _recalculateResult = ep.RecalculateDocument(
          DatabaseContext.Current.PathToDatabase,
          DatabaseContext.Current.Database.Key,
          _orderDraft.TemporaryOrderInternalId,
          out _recalculateErrorMessage);
        // A successful result is dropped if Cancel was requested during the call, so the draft is
        // not refreshed and the run is reported as failed.
        if (_recalculateResult && !_externalPricingCanceling)
        {
          // After a successful run, the draft is reloaded and the cached common pricing data is
          // cleared, so prices from before the recalculation are not reused.
          _orderDraft.RefreshOrderDraft();

          // Clear cashed data from CommonPricing
          _orderDraft.CommonPricingRepository.ActualOrderItemPricingDataClear();
        }
        else
        {
          _recalculateResult = false;
        }
      }
      _externalPricingRunning = false;
      _externalPricingCanceling = false;
    }

    private IExternalPricing GetExternalPricing()
    {
      if (_externalPricing == null)
      {
        var externalPricing = GetExternalPricingFromConfiguration();

        // A configured calculator takes precedence; the global instance is used when none is
        // configured or creating it failed.
        _externalPricing = externalPricing ?? BusinessLayerStateInternal.Instance.ExternalPricing;
      }

      return _externalPricing;
    }

    private IExternalPricing GetExternalPricingFromConfiguration()
    {
      IExternalPricing externalPricing = null;

      try
      {
        XElement externalPricingElement = GetExternalPricingElementFromConfiguration();

        if (externalPricingElement != null)
        {
          var externalPricingCalculator = GetExternalPricingCalculatorFromConfiguration(externalPricingElement);

          if (externalPricingCalculator != null)
          {
            externalPricing = new ExternalPricingFromConfig(externalPricingCalculator);
          }
        }
      }
      catch (Exception e)
      {
        // Any failure, including a constructor or reflection error, is logged and yields null,
        // which makes GetExternalPricing fall back to the global instance.
        BusinessLayerStateInternal.Instance.LogWarning("Create ExternalPricingCalculator from configuration failed. Details: " + e);
      }

      return externalPricing;
    }

    private XElement GetExternalPricingElementFromConfiguration()
    {
      XElement externalPricingElement = null;

      try
      {
#pragma warning disable CA2100, S3649
        // The configuration XML is taken from the first non-null of the three data columns.
        String query = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
         LIMIT 1";
#pragma warning restore CA2100, S3649

        using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(query, true,
          new DbStringParameter("@cfgName", ExternalPricingConfigurationName, true),
          new DbStringParameter("@cfgKind", XmlConfigurationRepository.ConfigurationDesc, true)))
        {
          if (dataReader != null)
          {
            string xmlData = dataReader.GetStringValue("ConfigValue", true);

            if (!string.IsNullOrWhiteSpace(xmlData))
            {
              // Only the first child node of the first Configuration element is used. For
              // <Configuration><MyCalc/></Configuration> that node is MyCalc; if the first node is
              // not an element, the cast gives null and no calculator is built.
              XElement configurationElement = XDocument.Parse(xmlData.Trim()).
                                              Descendants("Configuration").FirstOrDefault();
              if (configurationElement != null)
              {
                externalPricingElement = configurationElement.FirstNode as XElement;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        BusinessLayerStateInternal.Instance.LogWarning("Read external pricing configuration failed. Details: " + e);
      }

      return externalPricingElement;
    }

    private static IExternalPricingCalculator GetExternalPricingCalculatorFromConfiguration(XElement externalPricingElement)
    {
      IExternalPricingCalculator externalPricingCalculator = null;

      // The element name chooses the class, and the whole element's XML is passed to its
      // constructor.
      string externalPricingCalculatorName = externalPricingElement.Name.ToString();
      string configurationString = externalPricingElement.ToString();

      foreach (Type type in Assembly.GetAssembly(typeof(IExternalPricingCalculator)).GetTypes())
      {
        if (typeof(IExternalPricingCalculator).IsAssignableFrom(type))
        {
          // The first class whose name matches case-insensitively is instantiated. It needs a
          // constructor that accepts the configuration string, a logger and a database object;
          // otherwise Activator throws and the caller logs a warning.
          if (type.IsClass && type.Name.Equals(externalPricingCalculatorName, StringComparison.InvariantCultureIgnoreCase))
          {
            externalPricingCalculator = (IExternalPricingCalculator)Activator.CreateInstance(type,
              configurationString, new ExternalPricingLogger(), new ExternalPricingDatabase());
            break;
          }
        }
      }

      return externalPricingCalculator;
    }
  }
}
