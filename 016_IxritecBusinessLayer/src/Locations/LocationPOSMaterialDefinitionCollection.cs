/*
 * Lists the POS-material codelist entries enabled for one sales team through CodelistST, keyed by
 * CL_KEY, with each item loaded through LocationPOSMaterial. LocationPOSMaterialCollection derives
 * from it and adds a per-location join on top of the same source.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationPOSMaterialDefinitionCollection : BusinessObjectCollection<int, LocationPOSMaterial>
    {
        internal LocationPOSMaterialDefinitionCollection(int salesTeamInternalId) : base("Codelist.CL_KEY", DataSourceStatement, OnlyLocationPOSMaterialStatement, new DbIntParameter("salesTeamId", salesTeamInternalId), new DbIntParameter("codelistId", (int)CodelistItemId.LocationPosMaterial))
        {
            // Entries without a sequence number count as 32768 and so sort last, and ties fall
            // back to the name; for example sequence numbers 3, null and 1 come out as 1, 3, null.
            SetItemsOrder(new SortingDescription("coalesce(CL_SeqNo,32768)", SortingDirection.Ascending), new SortingDescription("CL_TParam", SortingDirection.Ascending));
        }

        public LocationPOSMaterial GetLocationPOSMaterial(int posMaterialInternalId)
        {
            return GetObjectByInternalId(posMaterialInternalId);
        }

        public LocationPOSMaterial GetLocationPOSMaterialAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override LocationPOSMaterial Load(int primaryKey)
        {
            return new LocationPOSMaterial(primaryKey);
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
