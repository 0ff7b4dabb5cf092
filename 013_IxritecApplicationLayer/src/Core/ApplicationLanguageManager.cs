/*
 * Reads and writes the UI language stored in GlobalCfg/GlobalCfg.xml under a given folder. It also
 * keeps a separate copy of the last synchronized language in application settings.
 * GetActualLanguageAsync is the shared reader: SaveLastSyncLanguage copies its result into the
 * settings group, and GetLastSyncLanguage reads that copy back. The settings group is created in
 * the constructor from ApplicationSessionContext.Instance, so that context must be ready before
 * this class is built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Linq;
using DalleZo.Core.Interfaces.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Core
{
    // In app under IoC container, do not delete
    public class ApplicationLanguageManager
    {
        private const string GlobalCfgFileName = "GlobalCfg.xml";
        private const string GlobalCfgFolderName = "GlobalCfg";
        private const string LastSyncLanguage = "LastSyncLanguage";
        private const string GlobalCfgConfigRootElementName = "ConfigRoot";
        private const string GlobalCfgLanguageElementName = "UILanguage";
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Base folder under which the GlobalCfg subfolder is looked up again on every read and
        /// write.
        /// </summary>
        private IFolder _configFolder;
        internal ApplicationLanguageManager(IFolder configFolder)
        {
            this._configFolder = configFolder;
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("ApplicationLanguagesSettings");
        }
        /// <summary>
        /// Returns null when the GlobalCfg folder, the file, or a non-blank UILanguage value is
        /// missing. The XML is expected to have a ConfigRoot root element with a UILanguage child.
        /// </summary>
        public async Task<Language> GetActualLanguageAsync()
        {
            Language result = null;
            IFolder configFolder = await _configFolder.TryGetFolderAsync(ApplicationLanguageManager.GlobalCfgFolderName);
            if (configFolder != null)
            {
                IFile globalCfgFile = await configFolder.TryGetFileAsync(ApplicationLanguageManager.GlobalCfgFileName);

                if (globalCfgFile != null)
                {
                    using (System.IO.Stream stream = await globalCfgFile.OpenStreamForReadAsync())
                    {
                        var languageElement = XDocument.Load(stream).Element(ApplicationLanguageManager.GlobalCfgConfigRootElementName).Element(ApplicationLanguageManager.GlobalCfgLanguageElementName);
                        if (!string.IsNullOrWhiteSpace(languageElement.Value))
                        {
                            result = new Language(languageElement.Value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does nothing when the folder or the file is missing, so a language is only written into
        /// a file that already exists.
        /// </summary>
        public async Task SaveActualLanguageAsync(Language language)
        {
            IFolder configFolder = await _configFolder.TryGetFolderAsync(ApplicationLanguageManager.GlobalCfgFolderName);
            if (configFolder != null)
            {
                IFile globalCfgFile = await configFolder.TryGetFileAsync(ApplicationLanguageManager.GlobalCfgFileName);

                if (globalCfgFile != null)
                {
                    using (System.IO.Stream stream = await globalCfgFile.OpenStreamForWriteAsync())
                    {
                        var xDocument = XDocument.Load(stream);
                        xDocument.Element(ApplicationLanguageManager.GlobalCfgConfigRootElementName).Element(ApplicationLanguageManager.GlobalCfgLanguageElementName).SetValue(language.LanguageTag);
                        // Truncates the stream after loading, so the saved document fully replaces
                        // the old bytes even when it is shorter than before.
                        stream.SetLength(0);
                        xDocument.Save(stream);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the tag of the language currently in the file under the LastSyncLanguage key of
        /// the ApplicationLanguagesSettings group.
        /// </summary>
        internal async Task SaveLastSyncLanguage()
        {
            Language actuallLanguage = await this.GetActualLanguageAsync();
            _applicationSettings.SetSettingAsString(ApplicationLanguageManager.LastSyncLanguage, actuallLanguage.LanguageTag);
        }

        internal Language GetLastSyncLanguage()
        {
            Language result = null;
            string value = _applicationSettings.GetSettingAsString(ApplicationLanguageManager.LastSyncLanguage);
            // A null, empty or whitespace setting means no language was stored, and the method
            // returns null.
            if (!string.IsNullOrWhiteSpace(value))
            {
                result = new Language(value);
            }

            return result;
        }
    }
}
