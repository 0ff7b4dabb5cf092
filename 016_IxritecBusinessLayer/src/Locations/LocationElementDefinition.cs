/*
 * Loads one location-element definition from the codelist by its key as soon as it is constructed,
 * keeping its key, name and trade-equipment flag.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationElementDefinition
    {
        internal LocationElementDefinition(int locationElementDefinitionInternalId)
        {
            // TradeEquipment is true when the FlagTradeEquipment bit is set in CL_Flags; for
            // example flags 5 (binary 101) masked with 1 give 1, which equals 1, so true, while
            // flags 4 give 0, so false.
            const string statement = @"
         select Codelist.CL_KEY as CodelistItemInternalId,
                Codelist.CL_TParam as Name,
                ((Codelist.CL_Flags & @flagTradeEquipment) = @flagTradeEquipment) as TradeEquipment,
                Codelist.CL_TReserved as TextValue,
                Codelist.CL_LReserved as IntegerValue,
                Codelist.CL_NReserved as DecimalValue
         from Codelist
         where Codelist.CL_ID = @clId
           and Codelist.CL_KEY = @clKey";

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(statement, true,
                new DbIntParameter("@flagTradeEquipment", FlagTradeEquipment),
                new DbIntParameter("@clId", (int)CodelistItemId.LocationElement),
                new DbIntParameter("@clKey", locationElementDefinitionInternalId)))
            {
                // A key that is missing, or that exists only outside the location-element
                // codelist, throws RecordNotFoundException.
                if (reader == null) throw new RecordNotFoundException();

                FillFieldsFromDataReader(reader);
            }
        }

        public int LocationElementDefinitionInternalId { get; internal set; }

        public string Name { get; internal set; }

        public bool IsTradeEquipment { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A null key column becomes 0, and TradeEquipment is cast from a nullable bool, so
            // that column must come back non-null.
            LocationElementDefinitionInternalId = readerRow.GetIntValue("CodelistItemInternalId").GetValueOrDefault();
            Name = readerRow.GetStringValue("Name", true);
            IsTradeEquipment = (bool)readerRow.GetBoolValue("TradeEquipment");
        }

        private const int FlagTradeEquipment = 0x01;
    }
}
