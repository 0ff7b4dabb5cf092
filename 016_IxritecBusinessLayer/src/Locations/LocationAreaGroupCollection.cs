/*
 * Lists the distinct area group names in the location-area codelist for a location's sales team,
 * and turns each name into a LocationAreaGroup that can list its own areas.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationAreaGroupCollection : BusinessObjectCollection<string, LocationAreaGroup>
   {
      #region Statements

      private const string DataSourceStatement = @"
         Codelist
            join CodelistST
              on CodelistST.CL_ID = Codelist.CL_ID
             and CodelistST.CL_KEY = Codelist.CL_KEY
             and CodelistST.ST_ID = @salesTeamId";

      private const string OnlyLocationAreaStatement = @"
         and Codelist.CL_ID = @codelistId";

      #endregion

      #region Fields

      private readonly int _salesTeamInternalId;

      #endregion

      #region Constructor

      /// <summary>
      /// The distinct CL_Other value serves as the key, so a group's name is its identity and
      /// GetLocationAreaGroup looks groups up by name.
      /// </summary>
      internal LocationAreaGroupCollection(Location location)
         : base("distinct Codelist.CL_Other", DataSourceStatement, OnlyLocationAreaStatement,
            new DbIntParameter("salesTeamId", location.SalesTeamInternalId),
            new DbIntParameter("codelistId", (int)CodelistItemId.LocationArea))
      {
         SetItemsOrder(new SortingDescription("Codelist.CL_Other", SortingDirection.Ascending));
         // Kept so Load can pass the same sales team to each group's area query.
         _salesTeamInternalId = location.SalesTeamInternalId;
      }

      #endregion


      #region Methods

      public LocationAreaGroup GetLocationAreaGroup(string name)
      {
         return GetObjectByInternalId(name);
      }

      public LocationAreaGroup GetLocationAreaGroupAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      #endregion

      #region Overridden methods

      /// <summary>
      /// Building a group runs no query; its areas load when first read.
      /// </summary>
      protected override LocationAreaGroup Load(string primaryKey)
      {
         return new LocationAreaGroup(primaryKey, _salesTeamInternalId);
      }

      #endregion
   }
}
