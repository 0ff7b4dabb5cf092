/*
 * Lists the location areas of one area group that are enabled for a sales team, as keys into the
 * Codelist table, and builds LocationArea objects from those keys on demand through the Load
 * override.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationAreaCollection : BusinessObjectCollection<int, LocationArea>
   {
      #region Statements

      /// <summary>
      /// Joining CodelistST keeps only codelist items assigned to the given sales team.
      /// </summary>
      private const string DataSourceStatement = @"
         Codelist
            join CodelistST
              on CodelistST.CL_ID = Codelist.CL_ID
             and CodelistST.CL_KEY = Codelist.CL_KEY
             and CodelistST.ST_ID = @salesTeamId";

      private const string OnlyLocationAreaStatement = @"
         and Codelist.CL_ID = @codelistId";

      private const string OnlyLocationAreaGroupStatement = @"
         and Codelist.CL_Other = @codelistOther";

      #endregion

      #region Constructor

      /// <summary>
      /// Items are keyed by CL_KEY and filtered to the location-area codelist and to items whose
      /// CL_Other equals the group name.
      /// </summary>
      internal LocationAreaCollection(string nameAreaGroup, int salesTeamInternalId)
         : base("Codelist.CL_KEY", DataSourceStatement, OnlyLocationAreaStatement + OnlyLocationAreaGroupStatement,
            new DbIntParameter("salesTeamId", salesTeamInternalId),
            new DbIntParameter("codelistId", (int)CodelistItemId.LocationArea),
            new DbStringParameter("codelistOther", nameAreaGroup, true))
      {
         // Items without a sequence number get 32768 and so sort after numbered ones; ties are
         // ordered by name, so items numbered 1 and 2 come first and unnumbered ones follow
         // alphabetically.
         SetItemsOrder(
            new SortingDescription("coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription("CL_TParam", SortingDirection.Ascending));

         SetItemsOrder(
            new SortingDescription("coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription("CL_TParam", SortingDirection.Ascending));
      }

      #endregion

      #region Methods

      public LocationArea GetLocationArea(int locationAreaInternalId)
      {
         return GetObjectByInternalId(locationAreaInternalId);
      }

      public LocationArea GetLocationAreaAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      #endregion

      #region Overridden methods

      /// <summary>
      /// Each key runs the single-item LocationArea query.
      /// </summary>
      protected override LocationArea Load(int primaryKey)
      {
         return new LocationArea(primaryKey);
      }

      #endregion
   }
}
