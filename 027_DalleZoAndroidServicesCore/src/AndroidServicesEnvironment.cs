using System;
using System.IO;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.AndroidServices.Core
{
    /// <summary>
    /// Provides environment of Android platform services against being killed by Android OS
    /// </summary>
    public class AndroidServicesEnvironment
    {
        private const string LogFolderName = "Log";
        private const string TempFolderName = "Temp";
        private readonly string _serviceName;
        private readonly LogLevel _logLevel;

        /// <param name="serviceName">
        /// Service name is used as subfolder name of the application's external files directory.
        /// This allows implementing isolated log files.
        /// </param>
        public AndroidServicesEnvironment(string serviceName, LogLevel logLevel = LogLevel.Info)
        {
            _serviceName = serviceName;
            _logLevel = logLevel;
        }

        /// <summary>
        /// Provides working folder to export application data to survive process kill
        /// </summary>
        public IFolder GetWorkingFolder()
        {
            // Each service gets its own subfolder under the external files directory, keeping its
            // files apart from other services.
            string folderPath = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, _serviceName);

            CreateFolderIfNotExists(folderPath);

            return new AndroidFolder(folderPath);
        }

        /// <summary>
        /// Provides temporary folder to export application data
        /// </summary>
        public IFolder GetTempFolder()
        {
            // Temp folder lives inside the working folder, so getting it also creates the working
            // folder first.
            string folderPath = Path.Combine(GetWorkingFolder().Path, TempFolderName);

            CreateFolderIfNotExists(folderPath);

            return new AndroidFolder(folderPath);
        }

        public AndroidLogger GetLogger(string? name = null)
        {
            string folderPath = Path.Combine(GetWorkingFolder().Path, LogFolderName);

            CreateFolderIfNotExists(folderPath);

            var folder = new AndroidFolder(folderPath);

            if (string.IsNullOrEmpty(name))
            {
                // Without a name each logger writes a new file stamped to the second, e.g.
                // 20240102030405; two loggers made in the same second share that name.
                name = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            return new AndroidLogger(new Logger(folder, name, _logLevel));
        }

        private static void CreateFolderIfNotExists(string folderPath)
        {
            // Directory.CreateDirectory already tolerates an existing folder; the check only skips
            // the call.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }
    }
}
