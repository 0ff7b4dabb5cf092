/*
 * Holds the locations of one customer, ordered newest first, and hands out Location objects loaded
 * by id for the given activity. New locations are added in memory only. Removal deletes the
 * database record first and then drops the item. Filtered loads receive the activity before the
 * base collection runs them.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationCollection : BusinessObjectCollection<int, Location>
   {
      #region Constants

      /// <summary>
      /// The inner join to the location-area codelist leaves out locations whose area is missing
      /// from it. The left join keeps locations without an EditableLocationAnswers row, so filters
      /// can test that column.
      /// </summary>
      private const string dataSourceStatement = @"
         LocationData 
            left outer join EditableLocationAnswers 
              on EditableLocationAnswers.LD_ID = LocationData.LD_ID
            join Codelist as CodelistArea
              on CodelistArea.CL_ID = @clIdArea
             and CodelistArea.CL_KEY = LocationData.LD_LocationArea";

      private const string OnlyCustomerStatement = @"
         and LocationData.CUS_ID = @customerId";

      #endregion

      #region Fields

      private readonly Customer _customer;
      private readonly CustomerActivity _activity;

      #endregion


      #region Constructors

      internal LocationCollection(Customer customer, CustomerActivity activity)
         : base("LocationData.LD_ID", dataSourceStatement, OnlyCustomerStatement,
            new DbIntParameter("@clIdArea", (int)CodelistItemId.LocationArea),
            new DbIntParameter("customerId", customer.CustomerInternalId))
      {
         _activity = activity;
         _customer = customer;
         // Sorted by issue time converted to local time, descending.
         SetItemsOrder(new SortingDescription("datetime(LD_IssuedAt,'localtime')", SortingDirection.Descending));
      }

      #endregion 

      #region Methods

      public Location GetLocation(int locationInternalId)
      {
         return GetObjectByInternalId(locationInternalId);
      }

      public Location GetLocationAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// The new location is only added to the collection; it reaches the database when its Save is
      /// called.
      /// </summary>
      public Location AddLocation()
      {
         var newLocation = new Location(_customer, _activity);
         InsertItem(newLocation);
         return newLocation;
      }

      public void RemoveLocation(Location location)
      {
         // Checked before any change, so a read-only location stays both in the database and in
         // the collection.
         if (location.IsReadOnly)
         {
            throw new InvalidOperationException();
         }

         location.Delete();
         DeleteItem(location);
      }

      public new IEnumerable<int> LoadItems(LocationCollectionFilterBuilder filterBuilder)
      {
         // The builder's read-only and editable flags need the activity id, so they become filters
         // here before the base load.
         filterBuilder.SetParameterForFilter(_activity);
         return base.LoadItems(filterBuilder);
      }

      #endregion

      #region Overridden methods

      protected override Location Load(int primaryKey)
      {
         return new Location(primaryKey, _customer, _activity);
      }

      #endregion
   }
}
