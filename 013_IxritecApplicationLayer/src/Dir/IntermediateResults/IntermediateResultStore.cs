/*
 * Persists per-session recognition data as files in an IntermediateResults subfolder of the shared
 * data folder, which is created on first use. Intermediate results are written as plain text to
 * "<guid>_IntermediateResult.dat", while merged stitch data is serialized with
 * NetworkDataSerializer to "<guid>_MergedResult.dat". Each save, remove and load method waits on
 * one SemaphoreSlim and releases it in finally, so file operations through the singleton run one
 * at a time. The loaders list every ".dat" file, keep those with the wanted suffix and recover the
 * session id from the name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir.IntermediateResults
{
    internal class IntermediateResultStore
    {
        private const string IntermediateResultsFolderName = "IntermediateResults";
        private const string IntermediateResultFileSuffix = "_IntermediateResult.dat";
        private const string IntermediateResultFileExtension = ".dat";
        private const string MergedIntermediateResultFileSuffix = "_MergedResult.dat";

        /// <summary>
        /// Count of one makes this an async mutex shared by all six file operations.
        /// </summary>
        private readonly SemaphoreSlim _lock;

        private static IntermediateResultStore _instance;

        private IntermediateResultStore()
        {
            _lock = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Lazily created on the first access to Instance.
        /// </summary>
        public static IntermediateResultStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IntermediateResultStore();
                }

                return _instance;
            }
        }

        internal async Task<IntermediateResult> SaveIntermediateResultAsync(
            RirIntermediateRecognitionDataResult intermediateRecognitionResult, Guid sessionId)
        {
            try
            {
                await _lock.WaitAsync();

                // Resolves the folder, creates the session's file and opens a write stream in one
                // nested await chain.
                using (
                    var stream =
                        await (
                            await (await GetIntermediateResultsFolderAsync()).CreateFileAsync(
                                CreateIntermediateResultFileName(sessionId), true)
                        ).OpenStreamForWriteAsync())
                {
                    // Disposing the writer flushes the text before the stream closes.
                    using (var streamWriter = new StreamWriter(stream))
                    {
                        await streamWriter.WriteAsync(intermediateRecognitionResult.IntermediateRecognitionResults);
                    }
                }
                // Built from the input text, not read back from disk.
                return new IntermediateResult(sessionId, intermediateRecognitionResult.IntermediateRecognitionResults);
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task<MergedIntermediateResult> SaveMergedIntermediateResultAsync(Guid sessionId,
            RirFrontendStitchData mergedIntermediateResult)
        {
            var serializer = new NetworkDataSerializer();
            try
            {
                await _lock.WaitAsync();

                using (
                    var stream =
                        await (
                            await (await GetIntermediateResultsFolderAsync()).CreateFileAsync(
                                CreateMergedIntermediateResultFileName(sessionId), true)
                        ).OpenStreamForWriteAsync())
                {
                    // Writes the stitch object in the serializer's format;
                    // GetMergedIntermediateResultsAsync reads it back with the same serializer
                    // type.
                    serializer.Serialize(stream, mergedIntermediateResult);
                }

                return new MergedIntermediateResult(sessionId, mergedIntermediateResult);
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task RemoveIntermediateResultAsync(Guid sessionId)
        {
            try
            {
                await _lock.WaitAsync();

                var fileName = CreateIntermediateResultFileName(sessionId);
                var file = await (await GetIntermediateResultsFolderAsync()).TryGetFileAsync(fileName);
                // A missing file is ignored, so removing an unknown session does nothing.
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task RemoveMergedIntermediateResultAsync(Guid sessionId)
        {
            try
            {
                await _lock.WaitAsync();

                var fileName = CreateMergedIntermediateResultFileName(sessionId);
                var file = await (await GetIntermediateResultsFolderAsync()).TryGetFileAsync(fileName);
                // As with intermediate results, a missing merged file is not an error.
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        internal async Task<IEnumerable<IntermediateResult>> GetIntermediateResultsAsync()
        {
            var result = new List<IntermediateResult>();
            try
            {
                await _lock.WaitAsync();

                var resultsFolder = await GetIntermediateResultsFolderAsync();
                // Both kinds of file share the ".dat" extension, so this list holds both and the
                // suffix check below separates them.
                var intermediateResultFilesNames =
                    await
                        resultsFolder.GetFilesAsync(CancellationToken.None, IntermediateResultFileExtension);
                foreach (var intermediateResultFilesName in intermediateResultFilesNames
                    )
                {
                    if (intermediateResultFilesName.Name.EndsWith(IntermediateResultFileSuffix))
                    {
                        // A name such as "<guid>_IntermediateResult.dat" splits on '_' into the
                        // guid text first; a name whose prefix is not a guid makes Guid.Parse
                        // throw, which ends the whole load after the lock is released.
                        var sessionId =
                            Guid.Parse(intermediateResultFilesName.Name.Split(new[]{'_'}).First());
                        string intermediateResultData;
                        using (var stream = await intermediateResultFilesName.OpenStreamForReadAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                // The entire file is read as one string, matching how
                                // SaveIntermediateResultAsync wrote it.
                                intermediateResultData = await streamReader.ReadToEndAsync();
                            }
                        }

                        result.Add(new IntermediateResult(sessionId, intermediateResultData));
                    }
                }
            }
            finally
            {
                _lock.Release();
            }

            return result;
        }

        internal async Task<IEnumerable<MergedIntermediateResult>> GetMergedIntermediateResultsAsync()
        {
            var result = new List<MergedIntermediateResult>();
            var serializer = new NetworkDataSerializer();
            try
            {
                await _lock.WaitAsync();

                var resultsFolder = await GetIntermediateResultsFolderAsync();
                var intermediateResultFilesNames =
                    await
                        resultsFolder.GetFilesAsync(CancellationToken.None, IntermediateResultFileExtension);
                foreach (var intermediateResultFilesName in intermediateResultFilesNames
                    )
                {
                    // Only merged files are taken here; intermediate-result files in the same
                    // folder are skipped.
                    if (intermediateResultFilesName.Name.EndsWith(MergedIntermediateResultFileSuffix))
                    {
                        var sessionId =
                            Guid.Parse(intermediateResultFilesName.Name.Split(new[]{'_'}).First());
                        RirFrontendStitchData intermediateResultData;
                        using (var stream = await intermediateResultFilesName.OpenStreamForReadAsync())
                        {
                            // Deserializes the object written by
                            // SaveMergedIntermediateResultAsync.
                            intermediateResultData = serializer.Deserialize<RirFrontendStitchData>(stream);
                        }

                        result.Add(new MergedIntermediateResult(sessionId, intermediateResultData));
                    }
                }
            }
            finally
            {
                _lock.Release();
            }

            return result;
        }

        /// <summary>
        /// Looks the folder up and creates it only when absent; the store's methods call this while
        /// holding the lock, so the check and create do not interleave between them.
        /// </summary>
        private async Task<IFolder> GetIntermediateResultsFolderAsync()
        {
            var workingFolder = ApplicationSessionContext.Instance.SharedDataFolder;
            var intermediateResultsFolder = await workingFolder.TryGetFolderAsync(IntermediateResultsFolderName);
            if (intermediateResultsFolder == null)
            {
                intermediateResultsFolder =
                    await workingFolder.CreateFolderAsync(IntermediateResultsFolderName);
            }

            return intermediateResultsFolder;
        }

        /// <summary>
        /// Concatenation formats the guid in its default hyphenated form, which has no underscores,
        /// so splitting the name on '_' yields exactly the guid again.
        /// </summary>
        private static string CreateIntermediateResultFileName(Guid sessionId)
        {
            var intermediateResultsFolderName = sessionId;
            return intermediateResultsFolderName + IntermediateResultFileSuffix;
        }

        private static string CreateMergedIntermediateResultFileName(Guid sessionId)
        {
            var intermediateResultsFolderName = sessionId;
            return intermediateResultsFolderName + MergedIntermediateResultFileSuffix;
        }
    }
}
