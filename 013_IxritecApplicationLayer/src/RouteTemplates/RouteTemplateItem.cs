/*
 * Wraps a business-layer route template item, passing reads and writes of its day, time, duration
 * and sequence number straight through to it, while holding application-layer wrappers for its
 * customer and activity type. Instances come from Create, which wraps the customer and any
 * activity type once; the ActivityType setter keeps the wrapper and the underlying item in step.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.RouteTemplates
{
  public class RouteTemplateItem
  {
    private readonly BusinessLayer.RouteTemplates.RouteTemplateItem _routeTemplateItem;
    private Customer _customer;
    /// <summary>
    /// Cached wrapper, set by Create and by the ActivityType setter, never read back from the
    /// wrapped item afterwards.
    /// </summary>
    private CodelistItem _activityType;

    private RouteTemplateItem(BusinessLayer.RouteTemplates.RouteTemplateItem routeTemplateItem, Customer customer)
    {
      _routeTemplateItem = routeTemplateItem;
      _customer = customer;
    }

    public CodelistItem ActivityType
    {
      get => _activityType;
      set
      {
        _activityType = value;
        // The null-conditional passes null through, so clearing the activity type also clears it
        // on the wrapped item.
        _routeTemplateItem.ActivityType = value?.BlCodelistItem;
      }
    }

    public int Seqno
    {
      get => _routeTemplateItem.Seqno;
      internal set => _routeTemplateItem.Seqno = value;
    }

    public Customer Customer => _customer;

    public int? RouteTemplateItemInternalId => _routeTemplateItem.RouteTemplateItemInternalId;

    public int Day
    {
      get => _routeTemplateItem.Day;
      set => _routeTemplateItem.Day = value;
    }

    public DateTime? Time
    {
      get => _routeTemplateItem.Time;
      set => _routeTemplateItem.Time = value;
    }

    public TimeSpan? Duration
    {
      get => _routeTemplateItem.Duration;
      set => _routeTemplateItem.Duration = value;
    }

    internal BusinessLayer.RouteTemplates.RouteTemplateItem RouteTemplateItemBl => _routeTemplateItem;
    

    /// <summary>
    /// A customer wrapper is always built; the activity type wrapper only when the wrapped item has
    /// one, otherwise it stays null.
    /// </summary>
    [SchedulerInvocationRequired]
    internal static RouteTemplateItem Create(BusinessLayer.RouteTemplates.RouteTemplateItem routeTemplateItem)
    {
      return new RouteTemplateItem(routeTemplateItem, new Customer(routeTemplateItem.Customer))
      {
        _activityType = routeTemplateItem.ActivityType == null ? null : new CodelistItem(routeTemplateItem.ActivityType)
      };
    }

    /// <summary>
    /// The same reference is always equal; otherwise both items need an internal id and the ids
    /// must match, so an item without an id equals only itself.
    /// </summary>
    public override bool Equals(object obj)
    {
      var result = false;
      if (obj is RouteTemplateItem other && (object)other == (object)this)
      {
        result = true;
      }
      if (!result && obj is RouteTemplateItem otherRouteTemplateItem)
      {
        if (_routeTemplateItem.RouteTemplateItemInternalId.HasValue)
        {
          if (otherRouteTemplateItem.RouteTemplateItemInternalId.HasValue)
          {
            if (otherRouteTemplateItem.RouteTemplateItemInternalId == _routeTemplateItem.RouteTemplateItemInternalId)
            {
              result = true;
            }
          }
        }
      }
      return result;
    }
  }
}
