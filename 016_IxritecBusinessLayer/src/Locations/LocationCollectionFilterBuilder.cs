/*
 * Collects optional filters for a location list. Area and activity filters are added at once. The
 * read-only and editable choices are only flagged and become filters when LocationCollection
 * supplies its activity through SetParameterForFilter.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      #region Constants

      /// <summary>
      /// Matches the read-only rule of Location: created by another activity or lacking an
      /// EditableLocationAnswers row, without checking the current activity's status.
      /// </summary>
      private const string OnlyReadOnlyStatement = @"
         and (   LocationData.APP_ID <> @activityId1
              or EditableLocationAnswers.LD_ID is null)";

      private const string OnlyEditableStatement = @"
         and LocationData.APP_ID = @activityId2
         and EditableLocationAnswers.LD_ID is not null";

      private const string OnlyAreaStatement = @"
         and LocationData.LD_LocationArea = @areaId";

      private const string OnlyActivityStatement = @"
         and LocationData.APP_ID = @activityId";

      #endregion

      #region Fields

      /// <summary>
      /// Setting both flags combines contradicting conditions, so the load returns no locations.
      /// </summary>
      private bool _onlyReadOnly;
      private bool _onlyEditable;

      #endregion

      #region Methods

      public void FilterEditableLocations()
      {
         _onlyEditable = true;
      }

      public void FilterLocationsCreatedOnActivity(CustomerActivity activity)
      {
         AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.ActivityInternalId)));
      }

      public void FilterReadOnlyLocations()
      {
         _onlyReadOnly = true;
      }

      public void FilterLocationsForArea(LocationArea area)
      {
         AddFilter(new Filter(OnlyAreaStatement, new DbIntParameter("areaId", area.LocationAreaInternalId)));
      }

      internal void SetParameterForFilter(CustomerActivity activity)
      {
         if (_onlyReadOnly)
         {
            // The parameter names activityId1 and activityId2 keep these filters from clashing
            // with each other and with activityId from FilterLocationsCreatedOnActivity.
            AddFilter(new Filter(OnlyReadOnlyStatement, new DbIntParameter("activityId1", activity.ActivityInternalId)));
         }

         if (_onlyEditable)
         {
            AddFilter(new Filter(OnlyEditableStatement, new DbIntParameter("activityId2", activity.ActivityInternalId)));
         }
      }

      #endregion
   }
}
