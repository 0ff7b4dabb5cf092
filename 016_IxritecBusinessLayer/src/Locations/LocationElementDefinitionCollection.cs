/*
 * Lists the location-element definitions available to one sales team: entries of the
 * location-element codelist that have a matching CodelistST row for that team. Items are keyed by
 * CL_KEY, and each one is loaded through LocationElementDefinition, which queries its own codelist
 * row.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationElementDefinitionCollection : BusinessObjectCollection<int, LocationElementDefinition>
    {
        internal LocationElementDefinitionCollection(int salesTeamInternalId) : base("Codelist.CL_KEY", DataSourceStatement, OnlyLocationPOSMaterialStatement, new DbIntParameter("salesTeamId", salesTeamInternalId), new DbIntParameter("codelistId", (int)CodelistItemId.LocationElement))
        {
            // Entries without a sequence number count as 32768 and so sort after numbered ones,
            // and ties fall back to the name; for example sequence numbers 5, null and 2 come out
            // as 2, 5, null.
            SetItemsOrder(new SortingDescription("coalesce(CL_SeqNo,32768)", SortingDirection.Ascending), new SortingDescription("CL_TParam", SortingDirection.Ascending));
        }

        public LocationElementDefinition GetLocationElementDefinition(int locationElementInternalId)
        {
            return GetObjectByInternalId(locationElementInternalId);
        }

        public LocationElementDefinition GeLocationElementDefinitionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override LocationElementDefinition Load(int primaryKey)
        {
            return new LocationElementDefinition(primaryKey);
        }

        private const string DataSourceStatement = @"
         Codelist
            join CodelistST
              on CodelistST.CL_ID = Codelist.CL_ID
             and CodelistST.CL_KEY = Codelist.CL_KEY
             and CodelistST.ST_ID = @salesTeamId";

        private const string OnlyLocationPOSMaterialStatement = @"
         and Codelist.CL_ID = @codelistId";
    }
}
