/*
 * Holds one import log entry of a monitoring answer, with its photo file name, result file name
 * and import time. One constructor loads an existing row by answer id and log Guid. The other
 * builds a new in-memory entry from MonitoringAnswerImportLogData and gives it a fresh Guid.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class MonitoringAnswerImportLog
   {
      private const string SelectMonitoringAnswerImportLogStatement = @"
         select MonitoringAnsImportLog.MTAIL_ID as LogId,
                MonitoringAnsImportLog.MTAIL_ImportedAt as ImportedAt,
                MonitoringAnsImportLog.MTAIL_Photo_StorageFileName as FileName,
                MonitoringAnsImportLog.MTAIL_Result_StorageFileName as ResultFileName
       from MonitoringAnsImportLog
       where MonitoringAnsImportLog.MTA_ID = @answerId
         and MonitoringAnsImportLog.MTAIL_ID = @logId";

      /// <summary>
      /// The row must match both the answer and the log id, so a log id that belongs to another
      /// answer is not found.
      /// </summary>
      internal MonitoringAnswerImportLog(Guid logInternalId, EditableMonitoringAnswer answer)
      {
         LogInternalId = logInternalId;

         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
           SelectMonitoringAnswerImportLogStatement, true,
           new DbIntParameter("answerId", answer.MonitoringAnswerInternalId),
            new DbGuidParameter("logId", logInternalId)
            ))
         {
            // An empty result raises RecordNotFoundException instead of giving a half-filled
            // object.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
         }
      }

      internal MonitoringAnswerImportLog(MonitoringAnswerImportLogData data)
      {
         // New entries get their key here, so every added log has a unique Guid before it is
         // inserted.
         LogInternalId = Guid.NewGuid();
         FileName = data.FileName;
         ResultFileName = data.ResultFileName;
         ImportedAt = data.ImportedAt;
      }

      public Guid LogInternalId { get; }

      public string FileName { get; set; }

      public string ResultFileName { get; set; }

      public DateTime ImportedAt { get; set; }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         FileName = dataReaderRow.GetStringValue("FileName", true);
         ResultFileName = dataReaderRow.GetStringValue("ResultFileName", true);
         // A NULL import time becomes DateTime.MinValue instead of failing.
         ImportedAt = dataReaderRow.GetDateTimeValue("ImportedAt").GetValueOrDefault();             
      }
   }
}
