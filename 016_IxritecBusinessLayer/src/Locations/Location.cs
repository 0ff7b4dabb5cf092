/*
 * Models one location record of a customer, either loaded by id from LocationData or created empty
 * for the current activity, and decides whether it may be edited. Loading reads the row once and
 * wraps area, activity and sales team in Lazy values, so their objects are built only on first
 * access. The area groups, POS materials and elements collections are also created lazily, with
 * this location as owner. Saving and deleting go through LocationRepository and are refused for
 * read-only locations, and a successful save makes the current activity the assigned one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations.Repository;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Locations
{
   public class Location
   {
      #region Statements

      /// <summary>
      /// The left join yields EditableId only when an EditableLocationAnswers row exists for the
      /// location; its absence makes a loaded location read-only.
      /// </summary>
      private const string LocationStatement = @"
         select LocationData.LD_ID as InternalId,
                LocationData.APP_ID as ActivityId,
                LocationData.LD_LocationArea as AreaId,
                LocationData.LD_IssuedAt as IssuedAt,
                LocationData.LD_Photo_StorageFileName as Photo,
                LocationData.ST_Id as SalesTeamId,
                EditableLocationAnswers.LD_ID as EditableId
         from LocationData
               left join EditableLocationAnswers
                      on EditableLocationAnswers.LD_ID = LocationData.LD_ID
         where LocationData.LD_ID = @locationId";

      private const string CheckLocationDataStatement = @"
         select 1
         from LocationData
         where LocationData.LD_ID = @locationId";

      #endregion

      #region Fields

      private readonly CustomerActivity _currentActivity;
      private readonly Customer _customer;
      /// <summary>
      /// Each Lazy defers building the repository or child collection until first use, so loading a
      /// location runs no extra queries for them.
      /// </summary>
      private readonly Lazy<LocationRepository> _locationRepository;
      private readonly Lazy<LocationAreaGroupCollection> _locationAreaGroupCollection;
      private readonly Lazy<LocationPOSMaterialCollection> _locationPOSMaterialCollection;
      private readonly Lazy<LocationElementCollection> _locationElementCollection;
      private Lazy<LocationArea> _locationArea;
      private Lazy<CustomerActivity> _assignedActivity;
      private Lazy<SalesTeam> _salesTeam;

      #endregion

      #region Constructors

      /// <summary>
      /// Loads an existing location and throws RecordNotFoundException when no LocationData row has
      /// the given id.
      /// </summary>
      internal Location(int locationInternalId, Customer customer, CustomerActivity currentActivity)
      {
         _customer = customer;
         _currentActivity = currentActivity;

         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationStatement, true,
            new DbIntParameter("@locationId", locationInternalId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
         }

         _locationRepository = new Lazy<LocationRepository>(() => new LocationRepository());
         _locationAreaGroupCollection = new Lazy<LocationAreaGroupCollection>(() => new LocationAreaGroupCollection(this));
         _locationPOSMaterialCollection = new Lazy<LocationPOSMaterialCollection>(() => new LocationPOSMaterialCollection(this));
         _locationElementCollection = new Lazy<LocationElementCollection>(() => new LocationElementCollection(this));
      }

      /// <summary>
      /// Creates an unsaved location for the current activity: LocationInternalId and DateCreated
      /// stay null, and Activity returns null until Save.
      /// </summary>
      internal Location(Customer customer, CustomerActivity currentActivity)
      {
         _customer = customer;
         _currentActivity = currentActivity;
         // The sales team comes from the user's default team, and SalesTeam returns that same
         // object instead of loading it by id.
         SalesTeamInternalId = currentActivity.User.DefaultSalesTeam.SalesTeamInternalId;
         ActivityInternalId = currentActivity.GetActivityInternalId();
         _locationArea = new Lazy<LocationArea>(() => null);

         _locationRepository = new Lazy<LocationRepository>(() => new LocationRepository());
         _locationAreaGroupCollection = new Lazy<LocationAreaGroupCollection>(() => new LocationAreaGroupCollection(this));
         _locationPOSMaterialCollection = new Lazy<LocationPOSMaterialCollection>(() => new LocationPOSMaterialCollection(this));
         _locationElementCollection = new Lazy<LocationElementCollection>(() => new LocationElementCollection(this));
         _salesTeam = new Lazy<SalesTeam>(() => currentActivity.User.DefaultSalesTeam);
         // Runs after ActivityInternalId is set, because ReadOnlyActivity compares it with the
         // current activity's id.
         IsReadOnly = ReadOnlyActivity();
      }

      #endregion

      #region Properties

      public int? LocationInternalId { get; internal set; }

      [MandatoryField]
      public LocationArea Area
      {
         get { return _locationArea.Value; }
         // Wraps the given value in a new Lazy that replaces the database-backed one, so later
         // reads return exactly what was set, including null.
         set { _locationArea = new Lazy<LocationArea>(() => value); }
      }

      public LocationPOSMaterialCollection POSMaterials
      {
         get { return _locationPOSMaterialCollection.Value; }
      }

      public LocationElementCollection Elements
      {
         get { return _locationElementCollection.Value; }
      }

      public LocationAreaGroupCollection AreaGroups
      {
         get { return _locationAreaGroupCollection.Value; }
      }

      public DateTime? DateCreated { get; internal set; }

      public string PhotoName { get; set; }

      public bool IsReadOnly { get; private set; }

      public CustomerActivity Activity
      {
         // Null while no activity is assigned, which is the case for a new location before its
         // first Save.
         get { return _assignedActivity == null ? null : _assignedActivity.Value; }
      }

      public SalesTeam SalesTeam
      {
         get { return _salesTeam.Value; }
      }

      internal int SalesTeamInternalId { get; private set; }

      internal int ActivityInternalId { get; private set; }

      internal Customer Customer
      {
         get { return _customer; }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Throws InvalidOperationException when the location is read-only or validation fails, so
      /// nothing is written in either case.
      /// </summary>
      public void Save()
      {
         if (IsReadOnly)
         {
            throw new InvalidOperationException();
         }

         if (!Validate().Result)
         {
            throw new InvalidOperationException();
         }

         _locationRepository.Value.Save(this, _currentActivity);

         // After a successful save the location counts as belonging to the current activity.
         _assignedActivity = new Lazy<CustomerActivity>(() => _currentActivity);
      }

      public LocationValidation Validate()
      {
         return _locationRepository.Value.Validate(this);
      }

      /// <summary>
      /// Removes only the database record; LocationCollection.RemoveLocation also drops it from the
      /// collection.
      /// </summary>
      internal void Delete()
      {
         if (IsReadOnly)
         {
            throw new InvalidOperationException();
         }

         _locationRepository.Value.Delete(this);
      }

      /// <summary>
      /// True when a LocationData row has this id, found without building a Location.
      /// </summary>
      internal static bool CheckIfExists(int locationInternalId)
      {
         using (var dataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckLocationDataStatement, true,
            new DbIntParameter("locationId", locationInternalId)))
         {
            return dataRow != null;
         }
      }

      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // A null column becomes 0 through GetValueOrDefault.
         LocationInternalId = readerRow.GetIntValue("InternalId").GetValueOrDefault();
         ActivityInternalId = readerRow.GetIntValue("ActivityId").GetValueOrDefault();
         DateCreated = readerRow.GetDateTimeValue("IssuedAt");
         PhotoName = readerRow.GetStringValue("Photo", true);

         var locationAreaId = readerRow.GetIntValue("AreaId");
         // The area id is captured now, but the LocationArea, which runs its own query, is built
         // only when Area is first read; a null AreaId gives a null Area.
         _locationArea = new Lazy<LocationArea>(() => locationAreaId.HasValue ? new LocationArea(locationAreaId.Value) : null);
         _assignedActivity = new Lazy<CustomerActivity>(() => new CustomerActivity(ActivityInternalId));
         // Must follow the ActivityInternalId assignment above: the location is read-only when the
         // current activity is not in progress, did not create it, or it has no
         // EditableLocationAnswers row.
         IsReadOnly = ReadOnlyActivity() || !readerRow.GetIntValue("EditableId").HasValue;

         // A null SalesTeamId stores 0 here, while SalesTeam itself returns null in that case.
         SalesTeamInternalId = readerRow.GetIntValue("SalesTeamId").GetValueOrDefault();
         var salesTeamId = readerRow.GetIntValue("SalesTeamId");
         _salesTeam = new Lazy<SalesTeam>(() => salesTeamId.HasValue ? new SalesTeam(salesTeamId.Value) : null);
      }

      /// <summary>
      /// True unless the current activity is in progress and has the location's activity id; an
      /// in-progress activity 12 viewing a location from activity 9 gets true.
      /// </summary>
      private bool ReadOnlyActivity()
      {
         return _currentActivity.Status != ActivityStatus.InProgress ||
                ActivityInternalId != _currentActivity.ActivityInternalId;
      }

      #endregion
   }
}
