/*
 * Builds a sync client engine from a temp folder path, a working folder and a log level. It
 * returns the client core's ISynchronization, not this namespace's.
 */
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    /// <summary>Provided for mocking purposes.</summary>
    internal interface ISynchronizationEngineFactory
    {
        Ixritec.Sync.Client.Core.ISynchronization Create(string tempFolderPath, IFolder syncWorkingFolder, LogLevel logLevel);
    }
}
