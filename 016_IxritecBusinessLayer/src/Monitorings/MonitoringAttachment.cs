/*
 * Loads one attachment record of a monitoring definition from MonitoringDefAttachment and exposes
 * its id, stored file name and display name. The internal constructor runs a single-row query
 * keyed by both the definition id and the attachment id, then copies the columns into the
 * properties through FillFieldsFromDataReader; MonitoringAttachmentCollection.Load creates
 * instances this way.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringAttachment
    {
        /// <summary>
        /// Filtering on both ids means an attachment id that belongs to another definition returns
        /// no row, the same as an id that does not exist.
        /// </summary>
        private const string FormQuestionAttachmentStatement = @"
         select MonitoringDefAttachment.MTDA_ID as InternalId,
                MonitoringDefAttachment.MTDA_StorageFileName as FileName,
                MonitoringDefAttachment.MTDA_Name as Name
           from MonitoringDefAttachment
          where MonitoringDefAttachment.MTD_ID = @monitoringDefId
            and MonitoringDefAttachment.MTDA_ID = @monitoringAttachmentInternalId";

        private byte[] _file;

        internal MonitoringAttachment(MonitoringDefinition monitoringDefinition, int monitoringAttachmentInternalId)
        {
            using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                FormQuestionAttachmentStatement, true, new DbIntParameter("monitoringDefId", monitoringDefinition.MonitoringDefinitionInternalId),
                new DbIntParameter("monitoringAttachmentInternalId", monitoringAttachmentInternalId)))
            {
                // No matching row means the attachment is absent for this definition, and throwing
                // here stops a half-filled object from being returned.
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(reader);
            }
        }

        public int MonitoringAttachmentInternalId { get; internal set; }
        public string FileName { get; internal set; }
        public string Name { get; internal set; }


        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null InternalId column becomes 0 instead of throwing.
            this.MonitoringAttachmentInternalId = dataReaderRow.GetIntValue("InternalId") ?? 0;
            this.FileName = dataReaderRow.GetStringValue("FileName", true);
            this.Name = dataReaderRow.GetStringValue("Name", true);
        }
    }
}
