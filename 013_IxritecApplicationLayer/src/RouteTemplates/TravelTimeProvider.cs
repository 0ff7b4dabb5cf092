/*
 * Computes travel times for a day's plan, both for route template items being planned after an
 * optional previous activity and for existing activities. Both return an empty dictionary when the
 * UseTravelTimes setting is off. Start and end points come from the day's stored location points,
 * each one falling back to the optimisation settings, and are resolved to home or depot
 * coordinates. Template items and real activities go into the same request. The items are told
 * apart by negative identifiers and mapped back to their item ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.RouteTemplates
{
  internal class TravelTimeProvider
  {
    /// <summary>
    /// Item ids are multiplied by this value to build request identifiers and divided by it to
    /// restore them. For example, item 3 becomes -30, and -30 / -10 gives 3. Only positive ids
    /// produce the negative key that the result filter keeps.
    /// </summary>
    private const int ActivityIdentificator = -10;
    private readonly TravelTimeStorage _travelTimeStorage;
    private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;
    private readonly LocationPointStorage _locationPointStorage;

    /// <summary>
    /// Each provider creates its own storage and settings instances.
    /// </summary>
    internal TravelTimeProvider()
    {
      _travelTimeStorage = new TravelTimeStorage();
      _activitiesOptimisationSettings = new ActivitiesOptimisationSettings();
      _locationPointStorage = new LocationPointStorage();
    }

    internal async Task<bool> GetUseTravelTimesAsync()
    {
      return await _activitiesOptimisationSettings.GetUseTravelTimesAsync();
    }

    internal async Task<LocationTypePoint> GetStartLocationTypePoint(DateTime day)
    {
      // Actually this returns the type of the last location, which special activities ended at (Home of Depot).
      // Usually this method is related to activities planning and the meaning of the last location is start location to plan for the new activities added.
      var values = await _locationPointStorage.GetLocationTypePointsAsync(day.Date);

      // The day's stored start point is used if there is one, otherwise the default start from the
      // settings.
      return values?.Item1 ?? await _activitiesOptimisationSettings.GetStartDailyActivitiesAsync();
    }

    /// <summary>
    /// Results are keyed by route template item id. An item's time is null when no travel data came
    /// back or it was not processed successfully. Duplicate item ids make Dictionary.Add throw.
    /// </summary>
    internal async Task<Dictionary<int, TimeSpan?>> GetTravelTimesToRouteTemplateItemsAsync(DateTime startDateTime, CustomerActivity previousActivity, List<RouteTemplateItem> routeTemplateItems)
    {
      Dictionary<int, TimeSpan?> dictionary = new Dictionary<int, TimeSpan?>();

      if (await _activitiesOptimisationSettings.GetUseTravelTimesAsync() == true)
      {
        var day = startDateTime.Date;
        var customersActivityDataForActivitiesDailyPlan = new List<CustomerActivityDataForActivitiesDailyPlan>();

        // The previous activity is sent with its real id, so it is excluded when results are
        // collected. When it is null, only the template items are sent.
        if (previousActivity != null)
        {
          customersActivityDataForActivitiesDailyPlan
            .Add(await GetCustomerActivityData(previousActivity));
        }

        // Every item is given the same start time. A missing duration counts as 0 minutes, and
        // Convert.ToInt32 rounds half to even, so 90.5 minutes becomes 90.
        foreach (var item in routeTemplateItems)
        {
          customersActivityDataForActivitiesDailyPlan
            .Add(
              new CustomerActivityDataForActivitiesDailyPlan
              {
                Start = startDateTime,
                ActivityIdentificator = item.RouteTemplateItemInternalId * ActivityIdentificator,
                ActivityType = item.ActivityType,
                Customer = item.Customer,
                DurationInMinutes = Convert.ToInt32(item.Duration?.TotalMinutes ?? 0),
              });
        }

        // get start and end geographic coordinates
        var startEndGeographicCoordinates = await GetStartEndGeographicCoordinatesAsync(day);

        // The storage fills TravelTimeData on the same objects, and the results are read back from
        // there.
        await _travelTimeStorage.SetTravelTimeToActivityForActivitiesDailyPlanAsync(
          startEndGeographicCoordinates.Item1,
          startEndGeographicCoordinates.Item2,
          customersActivityDataForActivitiesDailyPlan);

        // Keeps only the negative identifiers, which are the template items. Dividing by -10
        // restores each item id.
        foreach(var item in customersActivityDataForActivitiesDailyPlan.Where(x => x.ActivityIdentificator < 0))
        {
          dictionary.Add(item.ActivityIdentificator.Value / ActivityIdentificator, (item.TravelTimeData?.SuccessfullyProcessed ?? false) == true ? item.TravelTimeData.TravelTimeToActivity : null);
        }
      }

      return dictionary;
    }

    /// <summary>
    /// An empty list returns an empty dictionary without reading the settings. The first activity's
    /// start is taken as the start of the day, and the keys come straight from the storage result.
    /// </summary>
    internal async Task<Dictionary<int, TimeSpan?>> GetTravelTimesToActivitiesAsync(List<CustomerActivity> dayActivities)
    {
      Dictionary<int, TimeSpan?> dictionary = new Dictionary<int, TimeSpan?>();

      if (dayActivities.Count > 0)
      {
        if (await _activitiesOptimisationSettings.GetUseTravelTimesAsync() == true)
        {
          // get the start time to calculate travel time.
          // The one that begins the day will calculate the travel time from home.
          var startTime = dayActivities.First().Start;

          // get start and end geographic coordinates
          var startEndGeographicCoordinates = await GetStartEndGeographicCoordinatesAsync(startTime.Date);

          var travelTimesData = await _travelTimeStorage.GetTravelTimesDataAsync(startTime, dayActivities.Select(x => x as Activity)?.ToList(), startEndGeographicCoordinates.Item1, startEndGeographicCoordinates.Item2);
          foreach (var travelTimeData in travelTimesData)
          {
            dictionary.Add(travelTimeData.Key, travelTimeData.Value.TravelTimeToActivity);
          }
        }
      }

      return dictionary;
    }

    /// <summary>
    /// Uses the activity's real internal id. The duration is End minus Start, rounded to whole
    /// minutes.
    /// </summary>
    private async Task<CustomerActivityDataForActivitiesDailyPlan> GetCustomerActivityData(CustomerActivity customerActivity)
    {
      var customerActivityDataForActivitiesDailyPlan = 
        new CustomerActivityDataForActivitiesDailyPlan
        {
          Start = customerActivity.Start,
          ActivityIdentificator = customerActivity.ActivityInternalId,
          ActivityType = await customerActivity.GetTypeAsync(),
          Customer = await customerActivity.GetCustomerAsync(),
          DurationInMinutes = Convert.ToInt32(customerActivity.End.Subtract(customerActivity.Start).TotalMinutes),
        };

      return customerActivityDataForActivitiesDailyPlan;
    }

    /// <summary>
    /// Start and end each fall back to the settings on their own, so a stored start can pair with a
    /// default end.
    /// </summary>
    private async Task<Tuple<GeographicCoordinates, GeographicCoordinates>> GetStartEndGeographicCoordinatesAsync(DateTime day)
    {
      var values = await _locationPointStorage.GetLocationTypePointsAsync(day.Date);

      var startLocationTypePoint = values?.Item1 ?? await _activitiesOptimisationSettings.GetStartDailyActivitiesAsync();
      var endLocationTypePoint = values?.Item2 ?? await _activitiesOptimisationSettings.GetEndDailyActivitiesAsync();

      var startGeographicCoordinates = await GetGeographicCoordinates(startLocationTypePoint);
      var endGeographicCoordinates = await GetGeographicCoordinates(endLocationTypePoint);

      return new Tuple<GeographicCoordinates, GeographicCoordinates>(startGeographicCoordinates, endGeographicCoordinates);
    }
    /// <summary>
    /// A missing home or depot gives default-constructed coordinates. Any point other than Home or
    /// Depot gives null.
    /// </summary>
    private async Task<GeographicCoordinates> GetGeographicCoordinates(LocationTypePoint locationTypePoint)
    {
      GeographicCoordinates geographicCoordinates = null;

      switch (locationTypePoint)
      {
        case LocationTypePoint.Home:
          var home = await _activitiesOptimisationSettings.GetHomeAsync();
          geographicCoordinates = home != null ? home.GeographicCoordinates : new GeographicCoordinates();
          break;
        case LocationTypePoint.Depot:
          var depot = await _activitiesOptimisationSettings.GetDepotAsync();
          geographicCoordinates = depot != null ? depot.GeographicCoordinates : new GeographicCoordinates();
          break;
      }

      return geographicCoordinates;
    }
  }
}
