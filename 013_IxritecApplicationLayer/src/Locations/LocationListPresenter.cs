/*
 * Presents a customer's locations for one activity and keeps that list in step with locations
 * being created or deleted. Editable locations raise LocationCreated and LocationDeleted. The
 * handlers append a created location, or remove a deleted one, and post the change with its index
 * to listeners on the UI context. GetLocations rebinds those handlers. A new location made through
 * CreateNewLocationAsync is tracked at once, but it joins the location list only when its
 * LocationCreated event fires. Dispose disposes every editable location and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Data;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// Represents a list of locations that belongs to a customer
    /// </summary>
    public class LocationListPresenter : IDisposable
    {
        #region [Field]
        /// <summary>
        /// Supplies the customer and the business activity used to fetch the location collection.
        /// </summary>
        private readonly CustomerActivity _activity;
        /// <summary>
        /// The list shown to callers; GetLocations hands it to the presenter as it is.
        /// </summary>
        private readonly List<ApplicationLayer.Locations.Location> _locations;
        /// <summary>
        /// Locations made here by CreateNewLocationAsync, kept so Dispose can reach them before
        /// they join _locations.
        /// </summary>
        private readonly List<EditableLocation> _editableLocations;
        #endregion

        #region [Events]
        /// <summary>
        /// Raised on the UI context with the index at which the location was appended.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<EditableLocation>> TodayLocationAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<EditableLocation>> TodayLocationRemoved;
        #endregion

        #region [Constructors]
        internal LocationListPresenter(CustomerActivity activity, List<ApplicationLayer.Locations.Location> locations)
        {
            // Starts empty; only CreateNewLocationAsync adds to it.
            this._editableLocations = new List<EditableLocation>();
            this._locations = locations;
            this._activity = activity;
        }
        #endregion

        #region [Methods]

        public async Task<EditableLocation> CreateNewLocationAsync()
        {
            EditableLocation editableLocation = null;
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    // Adds the new business location to the customer's location collection for
                    // this activity, and the wrapper keeps that collection.
                    var locationCollection = this._activity.CustomerActivityBl.Customer.GetLocations(this._activity.CustomerActivityBl);
                    Ixritec.BusinessLayer.Locations.Location location = locationCollection.AddLocation();
                    editableLocation = new EditableLocation(location, locationCollection, true);
                    this._editableLocations.Add(editableLocation);
                }
            );
            // Hooked after the scheduled work, so its LocationCreated will later call
            // AddLocationAsync.
            this.HookEvents(editableLocation);
            return editableLocation;
        }

        /// <summary>
        /// Returns a list of locations that server as datasource for the visual collection.
        /// </summary>
        /// <returns>a list of locations that server as datasource for the visual collection</returns>
        public CollectionPresenter<ApplicationLayer.Locations.Location> GetLocations()
        {
            // Unhooking first keeps a repeated call from attaching a handler twice.
            UnhookEvents();
            HookEvents();
            return new CollectionPresenter<ApplicationLayer.Locations.Location>(this._locations);
        }

        /// <summary>
        /// Returns the locations grouped by the day they were created; a location not yet saved
        /// belongs to today.
        /// </summary>
        /// <returns>a group of locations for each day, in the order of the list</returns>
        public CollectionPresenter<LocationGroupByDayListPresenter> GetLocationsGroupedByDay()
        {
            // Groups by calendar day of DateCreated, and a location with no date counts as today;
            // a location created at 14:30 on some day gets that day's midnight as its key. LINQ
            // GroupBy yields groups in the order their first member appears, and each group gets
            // new lists, so removals inside a group do not change _locations.
            return new CollectionPresenter<LocationGroupByDayListPresenter>(
                this._locations
                    .GroupBy(x => x.DateCreated?.Date ?? DateTime.Today)
                    .Select(x => new LocationGroupByDayListPresenter(x.ToList(), x.OfType<EditableLocation>().ToList(), x.Key))
                    .ToList());
        }

        private void HookEvents()
        {
            if (this._locations != null)
            {
                foreach (ApplicationLayer.Locations.Location location in this._locations)
                {
                    // The cast assumes that every location that is not read-only is an
                    // EditableLocation.
                    if (!location.IsReadOnly)
                    {
                        this.HookEvents((EditableLocation)location);
                    }
                }
            }
        }

        private void UnhookEvents()
        {
            if (this._locations != null)
            {
                foreach (ApplicationLayer.Locations.Location location in this._locations)
                {
                    if (!location.IsReadOnly)
                    {
                        this.UnhookEvents((EditableLocation)location);
                    }
                }
            }
        }

        private void HookEvents(EditableLocation editableLocation)
        {
            editableLocation.LocationCreated += this.HandleEditableLocationCreated;
            editableLocation.LocationDeleted += this.HandleEditableLocationDeleted;
        }

        private void UnhookEvents(EditableLocation editableLocation)
        {
            editableLocation.LocationCreated -= this.HandleEditableLocationCreated;
            editableLocation.LocationDeleted -= this.HandleEditableLocationDeleted;
        }

        private void HandleEditableLocationDeleted(object sender, EditableLocationEventsArgs args)
        {
            this.RemoveLocationAsync(args.EditableLocation);
        }

        private void HandleEditableLocationCreated(object sender, EditableLocationEventsArgs args)
        {
            this.AddLocationAsync(args.EditableLocation);
        }

        private void RemoveLocationAsync(EditableLocation editableLocation)
        {
            // The index is taken by internal id before removal, so listeners get the position the
            // location had.
            int oldIndex = this._locations.FindIndex(x => x.BlLocation.LocationInternalId == editableLocation.BlLocation.LocationInternalId);
            this.UnhookEvents(editableLocation);
            this._locations.Remove(editableLocation);
            EventHandler<CollectionItemRemoveEventArgs<EditableLocation>> onTodayLocationRemoved = this.TodayLocationRemoved;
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

        /// <summary>
        /// Appends at the end, so a list that has 3 items after the add reports index 2.
        /// </summary>
        private void AddLocationAsync(EditableLocation editableLocation)
        {
            int newIndex;
            this._locations.Add(editableLocation);
            EventHandler<CollectionItemAddEventArgs<EditableLocation>> onTodayLocationAdded = this.TodayLocationAdded;
            if (onTodayLocationAdded != null)
            {
                newIndex = this._locations.Count() - 1;
                ApplicationSessionContext.Instance.PostInUiContext(
                    delegate
                    {
                        onTodayLocationAdded(this, new CollectionItemAddEventArgs<EditableLocation>(editableLocation, newIndex));
                    }
                );
            }
        }

        /// <summary>
        /// Disposes the editable locations in the shown list and then those made here, and clears
        /// both lists; the presenter holds no locations afterward.
        /// </summary>
        public void Dispose()
        {
            foreach (ApplicationLayer.Locations.Location location in this._locations)
            {
                EditableLocation editableLocation = location as EditableLocation;
                if (editableLocation != null)
                {
                    editableLocation.Dispose();
                }
            }
            this._locations.Clear();
            foreach (EditableLocation editableLocation in this._editableLocations)
            {
                editableLocation.Dispose();
            }
            this._editableLocations.Clear();
        }
        #endregion
    }
}
