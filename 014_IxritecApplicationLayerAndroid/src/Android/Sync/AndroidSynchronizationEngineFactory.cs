/*
 * Assembles the core synchronization engine from Android-specific parts: buffered streams, a
 * SQLite connection factory, HTTP communication and a compression stream. Each call builds fresh
 * instances of all four and passes them, with the working folder and log level, to the core
 * Synchronization constructor.
 */
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Client.Core.ClientDatabase;
using Ixritec.Sync.Client.Core.Downloading;
using Ixritec.Sync.Client.Core.HttpCommunication;
using Ixritec.Sync.Client.MonoAndroid;
using Ixritec.Sync.Client.MonoAndroid.ClientDatabase;
using Ixritec.Sync.Client.MonoAndroid.HttpCommunication;
using Ixritec.Sync.CommonImplementations.Compression;
using Ixritec.Sync.DataCommon.Compression;

namespace Ixritec.ApplicationLayer.Android.Android.Sync
{
    class AndroidSynchronizationEngineFactory : ISynchronizationEngineFactory
    {
        public Ixritec.Sync.Client.Core.ISynchronization Create(string tempFolderPath, IFolder syncWorkingFolder, LogLevel logLevel)
        {
            IBufferedStreamFactory bufferedStreamFactory = new AndroidBufferedStreamFactory();
            // The connection factory receives tempFolderPath, while syncWorkingFolder goes only to
            // the engine itself.
            IDatabaseConnectionFactory databaseConnectionFactory = new SqliteMonoConnectionFactory(tempFolderPath);
            IHttpCommunication httpCommunication = new AndroidHttpCommunication();
            ICompressionStream compressionStream = new NetAndMonoAndroidCompressionStream();

            return new Ixritec.Sync.Client.Core.Synchronization(bufferedStreamFactory, databaseConnectionFactory, httpCommunication, compressionStream, syncWorkingFolder, logLevel);

        }
    }
}
