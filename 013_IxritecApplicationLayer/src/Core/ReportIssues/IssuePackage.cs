/*
 * Pairs a package's data with its archive file and exposes only the archive's size and name
 * publicly, while both wrapped objects stay internal. GetSizeAsync asks the package data to
 * calculate its own size, apart from the archive file's Size.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using DalleZo.IssueReporter.Core.Packages;

namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    public class IssuePackage
    {
        private readonly PackageData _packageData;
        private readonly IFile _archivFile;

        internal IssuePackage(PackageData packageData, IFile archivFile)
        {
            _packageData = packageData;
            _archivFile = archivFile;
        }

        public long ArchiveFileSize => _archivFile.Size;
        public string ArchiveFileName => _archivFile.Name;

        internal PackageData PackageData => _packageData;
        internal IFile ArchivFile => _archivFile;

        public async Task<long> GetSizeAsync()
        {
            return await _packageData.CalculatePackageSizeAsync();
        }
    }
}
