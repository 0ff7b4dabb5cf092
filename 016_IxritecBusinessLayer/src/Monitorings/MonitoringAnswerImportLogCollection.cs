/*
 * Holds the import logs of one monitoring answer, keyed by the Guid in MTAIL_ID. The base class is
 * given the table and an extra " AND" condition that limits rows to this answer's id. Rows are
 * sorted by import time, converted to local time, with the oldest first. Each item is loaded
 * lazily through Load, which calls the loading constructor of MonitoringAnswerImportLog. Adding
 * and removing need the collection to be loaded first.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class MonitoringAnswerImportLogCollection : BusinessObjectCollection<Guid, MonitoringAnswerImportLog>
   {
      private readonly EditableMonitoringAnswer _answer;

      /// <summary>
      /// This starts with AND because it is appended to a condition that the base class builds.
      /// </summary>
      private const string OnlyMonitoringAnswerLogStatement = @" AND
         MonitoringAnsImportLog.MTA_ID = @answerId";

      internal MonitoringAnswerImportLogCollection(EditableMonitoringAnswer answer)
         : base("MTAIL_ID", "MonitoringAnsImportLog", OnlyMonitoringAnswerLogStatement,
            new DbIntParameter("answerId", answer.MonitoringAnswerInternalId))
      {
         _answer = answer;

         SetItemsOrder(new SortingDescription("datetime(MonitoringAnsImportLog.MTAIL_ImportedAt,'localtime')", SortingDirection.Ascending));
      }

      public MonitoringAnswerImportLog GetImportLog(Guid logInternalId)
      {
         return GetObjectByInternalId(logInternalId);
      } 

      /// <summary>
      /// The index follows the ascending ImportedAt order set in the constructor.
      /// </summary>
      public MonitoringAnswerImportLog GetImportLogAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      public MonitoringAnswerImportLog AddImportLog(MonitoringAnswerImportLogData data)
      {
         // If the collection is not loaded, adding throws InvalidOperationException instead of
         // changing a list that has not been read.
         if (!IsLoaded)
         {
            throw new InvalidOperationException();
         }

         var importLog = new MonitoringAnswerImportLog(data);

         InsertItem(importLog);

         return importLog;
      }

      public void RemoveImportLog(MonitoringAnswerImportLog item)
      {
         // Removing follows the same loaded-state rule as AddImportLog.
         if (!IsLoaded)
         {
            throw new InvalidOperationException();
         }

         DeleteItem(item);
      }

      internal void RefreshCollection()
      {
         ClearDefaultCondition();
         // Replaces the default condition with the answer filter and its answerId parameter,
         // so only this answer's logs are loaded after this call.
         AddDefaultCondition(OnlyMonitoringAnswerLogStatement, new DbIntParameter("answerId", _answer.MonitoringAnswerInternalId));
      }

      internal override Guid CreatePrimaryKey(DbDataReaderData dataReaderData)
      {
         return dataReaderData.GetGuidValue("MTAIL_ID");
      }

      /// <summary>
      /// The stored answer is passed so the lookup also checks that the log belongs to this answer.
      /// </summary>
      protected override MonitoringAnswerImportLog Load(Guid primaryKey)
      {
         return new MonitoringAnswerImportLog(primaryKey, _answer);
      }
   } 
}
