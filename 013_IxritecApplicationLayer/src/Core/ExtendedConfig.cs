/*
 * Keeps the log level in an XML file in the shared data folder. Initialize creates the file with
 * the default level when it is missing. ReadAllData parses the file through the Config base and
 * turns its LogLevel element into an ExtendedConfigData. Any failure while reading deletes the
 * file and returns the default, so the next Initialize call writes a fresh file.
 */
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core
{
    class ExtendedConfig : Config
    {
        private const string ExtendedConfigFileName = "ExtendedConfiguration.xml";
        private const string RootElementName = "ConfigRoot/";
        private const LogLevel DefaultLogLevel = LogLevel.Root;

        /// <summary>
        /// {0} receives the integer value of the default level, so the file stores the level as a
        /// number, which is the form ParseLogLevel expects.
        /// </summary>
        private const string DefaultExtendedConfigContent =
@"<?xml version=""1.0"" encoding=""utf-8""?><ConfigRoot><LogLevel>{0}</LogLevel></ConfigRoot>";

        public ExtendedConfig(IFolder sharedDataFolder) : base(sharedDataFolder, new XmlDocumentFactory(), ExtendedConfigFileName) { }

        public async Task Initialize()
        {
            var configFile = await ConfigFolder.TryGetFileAsync(ExtendedConfigFileName);
            if (configFile == null)
            {
                configFile = await ConfigFolder.CreateFileAsync(ExtendedConfigFileName, false);
                using (Stream stream = await configFile.OpenStreamForWriteAsync())
                {
                    // Writing starts at offset zero of the newly created file.
                    stream.Position = 0;
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        await writer.WriteAsync(string.Format(DefaultExtendedConfigContent, (int)DefaultLogLevel));
                        await writer.FlushAsync();
                    }
                }
            }
        }

        public async Task<ExtendedConfigData> ReadAllData()
        {
            ExtendedConfigData extendedConfigData;
            try
            {
                var xmlDocument = await CreateXmlDocument();
                const string LogLevelElementName = "LogLevel";
                // Queries "ConfigRoot/LogLevel"; a missing element yields null, which
                // ParseLogLevel maps to the default.
                string logLevelStr = GetNodeValue(xmlDocument, RootElementName, LogLevelElementName);
                LogLevel logLevel = ParseLogLevel(logLevelStr);
                extendedConfigData = new ExtendedConfigData(logLevel);
            }
            catch (System.Exception)
            {
                var oldConfigFile = await ConfigFolder.TryGetFileAsync(ExtendedConfigFileName);
                if (oldConfigFile != null)
                {
                    await oldConfigFile.DeleteAsync();
                }

                extendedConfigData = new ExtendedConfigData(DefaultLogLevel);
            }

            return extendedConfigData;
        }

        /// <summary>
        /// Example: "2" becomes (LogLevel)2, while null, empty or "Debug" fail int.TryParse and
        /// give DefaultLogLevel.
        /// </summary>
        private LogLevel ParseLogLevel(string logLevelStr)
        {
            var logLevel = DefaultLogLevel;
            if (int.TryParse(logLevelStr, out int parsedLevel))
                logLevel = (LogLevel) parsedLevel;
            return logLevel;
        }
    }

    public class ExtendedConfigData
    {
        public ExtendedConfigData(LogLevel loglevel)
        {
            LogLevel = loglevel;
        }

        public LogLevel LogLevel { get; private set; }
    }
}
