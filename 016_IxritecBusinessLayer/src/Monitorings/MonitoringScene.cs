/*
 * Represents one scene of a monitoring answer, identified by the answer, scene type and scene ids.
 * One constructor loads an existing row from MonitoringAnsScenes. The other creates a new scene in
 * memory for a known scene type, without touching the database. The scene type is held in a Lazy,
 * so for a loaded scene its own query runs only when MonitoringSceneType is first read.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringScene
    {
        private const string SQlStatement = @"
          select MonitoringAnsScenes.SCT_ID as SceneTypeInternalId,
                 MonitoringAnsScenes.SC_ID as SceneInternalId,
                 MonitoringAnsScenes.MTA_ID as MonitoringAnswerInternalId,
                 MonitoringAnsScenes.MTASC_HeatMapURL as HeatMapURL,
                 MonitoringAnsScenes.MTASC_StitchedPhotoURL as StitchedPhotoURL             
            from MonitoringAnsScenes
           where MonitoringAnsScenes.MTA_ID = @answerId
             and MonitoringAnsScenes.SCT_ID = @sceneTypeId 
             and MonitoringAnsScenes.SC_ID = @sceneId ";

        private Lazy<MonitoringSceneType> _monitoringSceneType;

        /// <summary>
        /// Loads the row for the three-part key; if no row matches, it throws
        /// RecordNotFoundException.
        /// </summary>
        internal MonitoringScene(int monitoringAnswerInternalId, int monitoringSceneTypeInternalId, int monitoringSceneInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database
                       .ExecuteQueryTopOne(SQlStatement, true,
                           new DbIntParameter("answerId", monitoringAnswerInternalId),
                           new DbIntParameter("sceneTypeId", monitoringSceneTypeInternalId),
                           new DbIntParameter("sceneId", monitoringSceneInternalId)))
            {
                if (dataReader == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReader);
            }
        }

        /// <summary>
        /// Used for new scenes. The type is already known, so the Lazy just returns it.
        /// MonitoringAnswerInternalId stays 0 and both URLs stay null until they are set.
        /// </summary>
        internal MonitoringScene(MonitoringSceneType monitoringSceneType, int monitoringSceneInternalId)
        {
            _monitoringSceneType = new Lazy<MonitoringSceneType>(() => monitoringSceneType);
            MonitoringSceneInternalId = monitoringSceneInternalId;
        }

        public int MonitoringSceneInternalId { get; private set; }
        public int MonitoringAnswerInternalId { get; private set; }

        public MonitoringSceneType MonitoringSceneType
        {
            get { return _monitoringSceneType.Value; }
        }

        [MandatoryField]
        public string HeatMapUrl { get; set; }

        [MandatoryField]
        public string StitchedPhotoUrl { get; set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReader)
        {
            // Null ids from the reader become 0 through GetValueOrDefault.
            MonitoringSceneInternalId = dataReader.GetIntValue("SceneInternalId").GetValueOrDefault();
            MonitoringAnswerInternalId = dataReader.GetIntValue("MonitoringAnswerInternalId").GetValueOrDefault();

            var monitoringSceneTypeInternalId = dataReader.GetIntValue("SceneTypeInternalId");

            // The scene type id is captured now, but the MonitoringSceneType query runs only on
            // the first access of the property. A null id gives a null type instead of a query.
            _monitoringSceneType = new Lazy<MonitoringSceneType>(
                () => monitoringSceneTypeInternalId == null
                    ? null
                    : new MonitoringSceneType(monitoringSceneTypeInternalId.Value));

            HeatMapUrl = dataReader.GetStringValue("HeatMapURL", true);
            StitchedPhotoUrl = dataReader.GetStringValue("StitchedPhotoURL", true);
        }
    }
}
