/*
 * Holds one question row of a monitoring definition, read from MonitoringDefRow: the internal id,
 * the Id column, the text and the note. The internal constructor queries the row by definition id
 * and row id, then fills the properties through FillFieldsFromDataReader. The class is abstract,
 * so concrete question types supply DataType, and MonitoringCategoryQuestionCollection creates
 * ShareOfShelfMonitoringCategoryQuestion instances through this constructor.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public abstract class MonitoringCategoryQuestion
    {
        /// <summary>
        /// Matching both ids means a row id taken from another definition returns no row and so
        /// raises RecordNotFoundException.
        /// </summary>
        private const string MonitoringRowStatement = @"
         select MonitoringDefRow.MTDR_ID as MonitoringQuestionInternalId,
                MonitoringDefRow.MTDR_RealID as Id,
                MonitoringDefRow.MTDR_Name as Text,
                MonitoringDefRow.MTDR_Note as Note,
                MonitoringDefRow.MTDR_InitType as InitType
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";

        internal MonitoringCategoryQuestion(MonitoringDefinition monitoringDefinition, int monitoringCategoryQuestionInternalId)
        {
            using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                MonitoringRowStatement, true, new DbIntParameter("monitoring_id", monitoringDefinition.MonitoringDefinitionInternalId),
                new DbIntParameter("monitoringRow_id", monitoringCategoryQuestionInternalId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(reader);
            }
        }

        public int MonitoringCategoryQuestionInternalId { get; private set; }
        public int CalculatedFromQuestionId { get; private set; }
        /// <summary>
        /// Id is a string read from MTDR_RealID and is separate from the integer internal key.
        /// </summary>
        public string Id { get; private set; }
        public string Text { get; private set; }
        public string Note { get; private set; }

        /// <summary>
        /// Each subclass fixes its own data type; the constructor does not read it from the row.
        /// </summary>
        public abstract MonitoringCategoryQuestionDataType DataType { get; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.MonitoringCategoryQuestionInternalId = readerRow.GetIntValue("MonitoringQuestionInternalId") ?? 0;
            this.Id = readerRow.GetStringValue("Id", true);
            this.Text = readerRow.GetStringValue("Text", true);
            this.Note = readerRow.GetStringValue("Note", true);
        }
    }
}
