/*
 * Names one group of location areas and lazily lists the areas in it for a sales team.
 */
using System;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationAreaGroup
   {
      #region Fields

      private readonly Lazy<LocationAreaCollection> _locationAreaCollection;

      #endregion

      #region Constructors

      internal LocationAreaGroup(string areaGroupName, int salesTeamInternalId)
      {
         Name = areaGroupName;
         // The area query runs only on the first read of LocationAreas, with the name and sales
         // team captured at construction.
         _locationAreaCollection = new Lazy<LocationAreaCollection>(
            () => new LocationAreaCollection(areaGroupName, salesTeamInternalId));
      }

      #endregion

      #region Properties

      public string Name { get; internal set; }

      public LocationAreaCollection LocationAreas
      {
         get { return _locationAreaCollection.Value; }
      }

      #endregion
   }
}
