/*
 * Keeps one current log file in the log folder and rotates it using a creation timestamp that is
 * stored in the application settings. Initialize must run once the logger exists. It makes sure
 * the current file and the timestamp both exist. Once the timestamp is more than 14 days old, it
 * prunes older archives and archives the current file. Archiving renames the current file with its
 * creation date, creates a fresh file under the same name and resets the stored timestamp, so the
 * file and the setting stay in step.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core.Logging
{
   public class AppLogger : Logger
   {
      private const string LogFileDateCreatedKey = "LogCreatedDate";

      private readonly IFolder _logFolder;

      public AppLogger(IFolder logFolder,
                       string logName)
         : base(logFolder, logName, ApplicationSessionContext.Instance.ExtendedConfigData.LogLevel)
      {
         _logFolder = logFolder;
      }

      public async Task<IFile[]> GetLogsAsync()
      {
         return await GetLogFilesAsync();
      }

      public async Task<IFile> GetActualLogFileAsync()
      {
         return await _logFolder.TryGetFileAsync(FileName);
      }

      internal async Task Initialize(IApplicationSettings applicationSettings)
      {
         IFile logFile = await _logFolder.TryGetFileAsync(FileName);

         // A missing file or a missing timestamp restarts the cycle, and an existing file is
         // archived first so its content is kept under a dated name.
         if ((logFile == null) || IsLogCreatedDateEmpty(applicationSettings))
         {
            if (logFile != null)
            {
               await ArchiveLogFile(applicationSettings, logFile, DateTime.Now);
            }
            applicationSettings.SetSettingAsString(LogFileDateCreatedKey, CurrentDateTime.Instance.Get().ToString(CultureInfo.InvariantCulture));
            logFile = await _logFolder.CreateFileAsync(FileName, true);
         }

         DateTime logFileDateCreated = GetLogFileDateCreated(applicationSettings);
         // A stored value that is unreadable parses back as the current time, which gives an age
         // of zero and skips rotation.
         if ((CurrentDateTime.Instance.Get() - logFileDateCreated).TotalDays > 14)
         {
            IFile[] files = (await GetLogFilesAsync()).Where(x => !x.Name.Equals(FileName))
                                                      .OrderBy(x => x.Name, StringComparer.InvariantCulture).ToArray();
            // The names differ only by their yyyy-MM-dd suffix, so ordering by name is oldest
            // first. Only the newest five archives are kept: with eight archives, i runs 0 to 2
            // and the three oldest are deleted.
            for (int i = 0; i < files.Length - 5; i++)
            {
               await files[i].DeleteAsync();
            }
            
            await ArchiveLogFile(applicationSettings, logFile, logFileDateCreated);
         }
      }

      private async Task ArchiveLogFile(IApplicationSettings applicationSettings, IFile logFile, DateTime logFileDateCreated)
      {
         string logFileNameWithoutExtension = Path.GetFileNameWithoutExtension(logFile.Name);
         string logFileExtension = Path.GetExtension(logFile.Name);
         // For example, "app.log" created on 2 March becomes "app_2024-03-02.log".
         await logFile.RenameAsync(string.Format("{0}_{1}{2}", logFileNameWithoutExtension, logFileDateCreated.ToString("yyyy-MM-dd"), logFileExtension), true);

         await _logFolder.CreateFileAsync(FileName, true);
         applicationSettings.SetSettingAsString(LogFileDateCreatedKey, CurrentDateTime.Instance.Get().ToString(CultureInfo.InvariantCulture));
      }

      private DateTime GetLogFileDateCreated(IApplicationSettings applicationSettings)
      {
         DateTime logFileDateCreated;
         try
         {
            string createdDateUtcStr = applicationSettings.GetSettingAsString(LogFileDateCreatedKey);
            // The value was written with the invariant culture, so it is parsed back with the same
            // culture.
            logFileDateCreated = (createdDateUtcStr == null) ? CurrentDateTime.Instance.Get() : Convert.ToDateTime(createdDateUtcStr, CultureInfo.InvariantCulture);
         }
         catch (Exception)
         {
            logFileDateCreated = CurrentDateTime.Instance.Get();
         }
         return logFileDateCreated;
      }

      private bool IsLogCreatedDateEmpty(IApplicationSettings applicationSettings)
      {
         string createdDateUtcStr = applicationSettings.GetSettingAsString(LogFileDateCreatedKey);
         return string.IsNullOrEmpty(createdDateUtcStr);
      }
   }
}
