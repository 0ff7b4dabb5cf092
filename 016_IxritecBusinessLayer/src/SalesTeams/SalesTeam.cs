/*
 * Loads one sales team row by its internal key and exposes its internal id, real id and name as
 * read-only properties. The internal constructor runs a single-row query and throws
 * RecordNotFoundException when no row comes back. Otherwise it copies the columns into the
 * properties. Equals first compares by reference and then compares all three values.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.SalesTeams
{
    public class SalesTeam
    {
        private const string SalesTeamStatement = @"
      select SalesTeam.ST_ID as SalesTeamInternalId,
             SalesTeam.ST_REALID as Id,
             SalesTeam.ST_NAME as Name 
      from SalesTeam 
      where SalesTeam.ST_ID = @stId";
        
        internal SalesTeam(int salesTeamId)
        {
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SalesTeamStatement, true,
                new DbIntParameter("stId", salesTeamId)))
            {
                // A null row means no SalesTeam row has this ST_ID, so construction fails instead
                // of leaving the properties unset.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public int SalesTeamInternalId { get; private set; }
        
        public string Id { get; private set; }
        
        public string Name { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null internal id becomes 0 through GetValueOrDefault.
            this.SalesTeamInternalId = dataReaderRow.GetIntValue("SalesTeamInternalId").GetValueOrDefault();
            this.Id = dataReaderRow.GetStringValue("Id", true);
            this.Name = dataReaderRow.GetStringValue("Name", true);
        }

        /// <summary>
        /// Two distinct instances count as equal when their id, name and internal id all match,
        /// e.g. two objects both loaded for the same ST_ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool flag = false;
            SalesTeam salesTeam = obj as SalesTeam;
            if (salesTeam != null)
            {
                flag = base.Equals(obj);
                if (!flag)
                {
                    flag = salesTeam.Id == this.Id && salesTeam.Name == this.Name && salesTeam.SalesTeamInternalId == this.SalesTeamInternalId;
                }
            }
            return flag;
        }
    }
}
