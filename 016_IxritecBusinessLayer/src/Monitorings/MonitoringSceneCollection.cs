/*
 * Holds the scenes of one monitoring answer, built on the generic business object collection. The
 * base constructor receives the key columns, the table and a condition that limits rows to this
 * answer. CreatePrimaryKey reads the aliased key columns back, and Load turns a key into a
 * MonitoringScene by querying its row. Adding and removing scenes go through CheckCanEditScenes,
 * and the available scene types come from one lazily built collection shared by all instances.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringSceneCollection : BusinessObjectCollection<MonitoringScenePrimaryKey, MonitoringScene>
    {
        private const string OnlyMonitoringAnswer = @"
         and MonitoringAnsScenes.MTA_ID = @answerId";

        private readonly int _monitoringAnswerInternalId;
        private readonly IMonitoringAnswerInternal _monitoringAnswer;

        /// <summary>
        /// The aliases SceneTypeId and SceneId in the key field list must match the names that
        /// CreatePrimaryKey reads.
        /// </summary>
        internal MonitoringSceneCollection(IMonitoringAnswerInternal monitoringAnswer)
            : base(
            primaryKeyFieldName: @"MonitoringAnsScenes.SCT_ID as SceneTypeId, MonitoringAnsScenes.SC_ID as SceneId",
            dataSource: @"MonitoringAnsScenes",
            defaultConditionStatement: OnlyMonitoringAnswer,
            defaultConditionParameters: new DbIntParameter("answerId", monitoringAnswer.MonitoringAnswerInternalId))
        {
            _monitoringAnswer = monitoringAnswer;
            // A missing answer id is stored as 0, and Load then uses that 0 in its query.
            _monitoringAnswerInternalId = monitoringAnswer.MonitoringAnswerInternalId.GetValueOrDefault();
            SetItemsOrder(new SortingDescription("MonitoringAnsScenes.SCT_ID", SortingDirection.Ascending));
        }

        public MonitoringScene GetMonitoringScene(MonitoringSceneType monitoringSceneType, int monitoringSceneInternalId)
        {
            return GetObjectByInternalId(new MonitoringScenePrimaryKey(monitoringSceneType.MonitoringSceneTypeInternalId, monitoringSceneInternalId));
        }

        /// <summary>
        /// Pristup sceni na zadatom indeksu.
        /// </summary>
        public MonitoringScene GetMonitoringSceneAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Throws InvalidOperationException unless the collection is loaded and the answer is open
        /// for edit. The new scene is created in memory, not read from the database.
        /// </summary>
        public MonitoringScene AddMonitoringScene(MonitoringSceneType monitoringSceneType, int monitoringSceneInternalId)
        {
            CheckCanEditScenes();
            var monitoringScene = new MonitoringScene(monitoringSceneType, monitoringSceneInternalId);
            InsertItem(monitoringScene);
            return monitoringScene;
        }

        public void RemoveMonitoringScene(MonitoringScene monitoringScene)
        {
            CheckCanEditScenes();
            DeleteItem(monitoringScene);
        }

        /// <summary>
        /// Static and created lazily, so every collection shares one MonitoringSceneTypeCollection,
        /// built on first access.
        /// </summary>
        public static MonitoringSceneTypeCollection AvailableMonitoringSceneTypes
        {
            get
            {
                return _availableMonitoringSceneTypes.Value;
            }
        }

        protected override MonitoringScene Load(MonitoringScenePrimaryKey primaryKey)
        {
            return new MonitoringScene(_monitoringAnswerInternalId, primaryKey.MonitoringSceneTypeInternalId, primaryKey.MonitoringSceneInternalId);
        }

        internal override MonitoringScenePrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // Null key columns become 0 instead of failing.
            return new MonitoringScenePrimaryKey(dataReaderData.GetIntValue("SceneTypeId").GetValueOrDefault(), dataReaderData.GetIntValue("SceneId").GetValueOrDefault());
        }

        /// <summary>
        /// The checks run in order, so an unloaded collection is reported before the edit state of
        /// the answer is examined.
        /// </summary>
        private void CheckCanEditScenes()
        {
            if (!IsLoaded)
                throw new InvalidOperationException("Collection is not loaded.");
            if (!_monitoringAnswer.IsOpenEdit)
                throw new InvalidOperationException("Monitoring answer is not in edit mode.");
        }

        private static readonly Lazy<MonitoringSceneTypeCollection> _availableMonitoringSceneTypes = new Lazy<MonitoringSceneTypeCollection>(() => new MonitoringSceneTypeCollection());
    }
}
