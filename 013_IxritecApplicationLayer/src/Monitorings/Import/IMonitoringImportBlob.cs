/*
 * Import blob that exposes its file name and loads its file asynchronously.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	internal interface IMonitoringImportBlob
	{
		string FileName { get; }
		Task<IFile> GetFileAsync();
	}
}
