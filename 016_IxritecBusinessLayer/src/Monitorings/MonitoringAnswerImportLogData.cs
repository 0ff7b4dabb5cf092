/*
 * Carries the file names and import time that AddImportLog copies into a new log entry.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class MonitoringAnswerImportLogData
   {
      public string FileName {get; set;}
      public string ResultFileName {get; set;}
      public DateTime ImportedAt { get; set; }
   }
}
