/*
 * Loads a scene type row by its internal id and exposes that internal id, the name, and the
 * SCT_RealID value as Id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringSceneType
    {
        private const string SQlStatement = @"
          select SceneType.SCT_ID as SceneTypeInternalId,
                 SceneType.SCT_RealID as Id,
                 SceneType.SCT_Name as Name             
            from SceneType
           where SceneType.SCT_ID = @sceneTypelId ";

        /// <summary>
        /// Queries immediately on construction. An id with no row throws RecordNotFoundException,
        /// so the lazy scene type of a loaded MonitoringScene can throw on first access.
        /// </summary>
        internal MonitoringSceneType(int monitoringSceneTypeInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database
                       .ExecuteQueryTopOne(SQlStatement, true, new DbIntParameter("sceneTypelId", monitoringSceneTypeInternalId)))
            {
                if (dataReader == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReader);
            }
        }

        public int MonitoringSceneTypeInternalId { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReader)
        {
            // A null internal id is read as 0. Id is a string and is separate from this integer
            // internal id.
            MonitoringSceneTypeInternalId = dataReader.GetIntValue("SceneTypeInternalId").GetValueOrDefault();
            Name = dataReader.GetStringValue("Name", true);
            Id = dataReader.GetStringValue("Id", true);
        }
    }
}
