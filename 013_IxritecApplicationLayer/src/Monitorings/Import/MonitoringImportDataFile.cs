/*
 * Wraps an IFile that is already available so it can be uploaded as an IMonitoringImportBlob,
 * exposing its name and returning the same file in a completed task.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class MonitoringImportDataFile : IMonitoringImportBlob
    {
        private readonly IFile _file;

        internal MonitoringImportDataFile(IFile file)
        {
            _file = file;
        }

        public string FileName =>  _file.Name;

        public Task<IFile> GetFileAsync()
        {
            return Task.FromResult(_file);
        }
    }
}
