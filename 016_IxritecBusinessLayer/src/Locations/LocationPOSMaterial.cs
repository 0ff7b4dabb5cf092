/*
 * Loads one entry of the POS-material codelist by its key when it is constructed, keeping only its
 * key and name.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationPOSMaterial
    {
        internal LocationPOSMaterial(int locationPOSMaterialInternalId)
        {
            const string statement = @"
         select Codelist.CL_KEY as CodelistItemInternalId,
                Codelist.CL_TParam as Name,
                Codelist.CL_TReserved as TextValue,
                Codelist.CL_LReserved as IntegerValue,
                Codelist.CL_NReserved as DecimalValue
         from Codelist
         where Codelist.CL_ID = @clId
           and Codelist.CL_KEY = @clKey";

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(statement, true,
                new DbIntParameter("@clId", (int)CodelistItemId.LocationPosMaterial),
                new DbIntParameter("@clKey", locationPOSMaterialInternalId)))
            {
                // A key not found in the POS-material codelist throws RecordNotFoundException
                // rather than leaving an empty object.
                if (reader == null) throw new RecordNotFoundException();

                FillFieldsFromDataReader(reader);
            }
        }

        public int POSMaterialInternalId { get; internal set; }

        public string Name { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A null key column becomes 0.
            POSMaterialInternalId = readerRow.GetIntValue("CodelistItemInternalId").GetValueOrDefault();
            Name = readerRow.GetStringValue("Name", true);
        }
    }
}
