/*
 * Reads the last saved installation result from an XML file in an InstallationResults subfolder of
 * a config folder. GetLastSavedInstalledPackageAsync asks GetInstallationResultFileAsync for the
 * file and deserializes it with XmlSerializer. When the folder or the file is missing, the result
 * is null.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Updater.Contract;

namespace Ixritec.ApplicationLayer.Core.Updates
{
    internal class InstallationResultStorage
    {
        private const string InstallationResultsFolder = "InstallationResults";
        private const string WinInstallationResultFile = "win8Full.xml";

        private readonly IFolder _configFolder;
        private readonly PlatformType _platform;

        internal InstallationResultStorage(IFolder configFolder, PlatformType platform)
        {
            _configFolder = configFolder;
            _platform = platform;
        }
        
        public async Task<InstallationResult> GetLastSavedInstalledPackageAsync()
        {
            InstallationResult result = null;
            IFile file = await GetInstallationResultFileAsync();
            if (file != null)
            {
                using (var stream = await file.OpenStreamForReadAsync())
                {
                    XmlSerializer xmlReader = new XmlSerializer(typeof (InstallationResult));
                    // A file that is not valid InstallationResult XML makes Deserialize throw
                    // instead of returning null.
                    result = (InstallationResult) xmlReader.Deserialize(stream);
                }
            }
            return result;
        }

        private async Task<IFile> GetInstallationResultFileAsync()
        {
            IFile result = null;
            // Only the Win platform has a result file here; any other platform, or a null config
            // folder, yields null without touching storage.
            if (_platform == PlatformType.Win && _configFolder != null)
            {
                IFolder folder = await _configFolder.TryGetFolderAsync(InstallationResultsFolder);
                if (folder != null)
                {
                    result = await folder.TryGetFileAsync(WinInstallationResultFile);
                }
            }
            return result;
        }
    }
}
