/*
 * Holds the locations that fall on one day and keeps that list in step when an editable location
 * in it is deleted. The deleted location is removed from both internal lists, and the removal,
 * with its old index, is posted to listeners on the UI context. Event subscriptions are made in
 * GetLocations, so deletions are tracked only after GetLocations has been called.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Data;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// Represents a list of locations grouped by day.
    /// </summary>
    public class LocationGroupByDayListPresenter
    {
        #region [Field]
        /// <summary>
        /// The day this group stands for, as passed in by the creator.
        /// </summary>
        private readonly DateTime _groupedByDay;
        /// <summary>
        /// All locations of the day, read-only and editable, in display order.
        /// </summary>
        private readonly List<ApplicationLayer.Locations.Location> _locations;
        /// <summary>
        /// The editable subset of _locations; only these raise LocationDeleted.
        /// </summary>
        private readonly List<EditableLocation> _editableLocations;
        #endregion

        #region [Events]
        /// <summary>
        /// Raised on the UI context with the index the location had before it was removed.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<EditableLocation>> EditableLocationRemoved;
        #endregion

        #region [Constructors]
        internal LocationGroupByDayListPresenter(List<ApplicationLayer.Locations.Location> locations, List<EditableLocation> editableLocations, DateTime groupedByDay)
        {
            this._locations = locations;
            this._editableLocations = editableLocations;
            this._groupedByDay = groupedByDay;
        }
        #endregion


        #region [Properties]
        public DateTime Date
        {
            get { return this._groupedByDay; }
        }
        #endregion


        #region [Methods]
        /// <summary>
        /// Returns a list of locations that server as datasource for the visual collection.
        /// </summary>
        /// <returns>a list of locations that server as datasource for the visual collection</returns>
        public CollectionPresenter<ApplicationLayer.Locations.Location> GetLocations()
        {
            // Unhooking first keeps a repeated GetLocations call from subscribing a handler twice,
            // because removing a handler that is not attached does nothing.
            UnhookEvents();
            HookEvents();
            return new CollectionPresenter<ApplicationLayer.Locations.Location>(this._locations);
        }

        private void HookEvents()
        {
            if (this._editableLocations != null)
            {
                foreach (EditableLocation editableLocation in this._editableLocations)
                {
                    this.HookEvents(editableLocation);
                }
            }
        }

        private void UnhookEvents()
        {
            if (this._editableLocations != null)
            {
                foreach (EditableLocation editableLocation in this._editableLocations)
                {
                    this.UnhookEvents(editableLocation);
                }
            }
        }

        private void HookEvents(EditableLocation editableLocation)
        {
            editableLocation.LocationDeleted += this.HandleEditableLocationDeleted;
        }

        private void UnhookEvents(EditableLocation editableLocation)
        {
            editableLocation.LocationDeleted -= this.HandleEditableLocationDeleted;
        }

        private void HandleEditableLocationDeleted(object sender, EditableLocationEventsArgs args)
        {
            this.RemoveLocationAsync(args.EditableLocation);
        }

        private void RemoveLocationAsync(EditableLocation editableLocation)
        {
            int oldIndex = -1;
            // The index is found before removal, by internal id, so it still points to the old
            // position that listeners need.
            oldIndex = this._locations.FindIndex(x => x.BlLocation.LocationInternalId == editableLocation.BlLocation.LocationInternalId);
            this.UnhookEvents(editableLocation);
            this._editableLocations.Remove(editableLocation);
            // List.Remove relies on Equals, which in Location matches by LocationInternalId.
            this._locations.Remove(editableLocation);
            // Copied into a local so the posted delegate calls the handlers present at this
            // moment.
            EventHandler<CollectionItemRemoveEventArgs<EditableLocation>> onTodayLocationRemoved = this.EditableLocationRemoved;
            if (oldIndex >= 0 && onTodayLocationRemoved != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    delegate
                    {
                        onTodayLocationRemoved(this, new CollectionItemRemoveEventArgs<EditableLocation>(editableLocation, oldIndex));
                    }
                );
            }
        }
        #endregion
    }
}
