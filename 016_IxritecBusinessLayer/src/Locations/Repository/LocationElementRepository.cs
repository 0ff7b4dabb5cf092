/*
 * Finds which element definition a stored location element belongs to by reading LDE_Type for a
 * given location id and element id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations.Repository
{
    internal class LocationElementRepository
    {
        internal int GetElementDefinitionInternalId(int locationInternalId, int locationElelementInternalId)
        {
            const string statement = @"
         select LocationDataElement.LDE_Type as Type
         from LocationDataElement
         where LocationDataElement.LD_ID = @locationId
           and LocationDataElement.LDE_ID = @elementId";

            int type;
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(statement, true, new DbIntParameter("@locationId", locationInternalId), new DbIntParameter("@elementId", locationElelementInternalId)))
            {
                // Both ids must match the same row, so an element id that belongs to another
                // location throws RecordNotFoundException, and a row with a null type yields 0.
                if (reader == null) throw new RecordNotFoundException();

                type = reader.GetIntValue("Type").GetValueOrDefault();
            }

            return type;
        }
    }
}
