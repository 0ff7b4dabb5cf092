/*
 * Lists the attachments that belong to one monitoring definition and loads each one by its MTDA_ID
 * through the BusinessObjectCollection base. The constructor passes the key column, the table, an
 * extra filter clause and its parameter to the base. Load builds a MonitoringAttachment for a key
 * using the stored definition, so the single-row query matches the same definition as the list
 * filter.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringAttachmentCollection : BusinessObjectCollection<int, MonitoringAttachment>
    {
        /// <summary>
        /// The fragment starts with "and", so it extends an existing condition rather than forming
        /// a complete where clause on its own.
        /// </summary>
        private const string OnlyMonitoringStatement = @"
         and MonitoringDefAttachment.MTD_ID = @monitoringDefId";

        private readonly MonitoringDefinition _monitoringDefinition;

        internal MonitoringAttachmentCollection(MonitoringDefinition monitoringDefinition)
            : base("MTDA_ID", "MonitoringDefAttachment", OnlyMonitoringStatement, new DbIntParameter("monitoringDefId", monitoringDefinition.MonitoringDefinitionInternalId))
        {
            this._monitoringDefinition = monitoringDefinition;
        }

        public MonitoringAttachment GetMonitoringAttachment(int monitoringAttachmentInternalId)
        {
            return this.GetObjectByInternalId(monitoringAttachmentInternalId);
        }

        public MonitoringAttachment GetMonitoringAttachmentAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }


        protected override MonitoringAttachment Load(int primaryKey)
        {
            return new MonitoringAttachment(this._monitoringDefinition, primaryKey);
        }
    }
}
