/*
 * Persists intermediate recognition text as one file per session id in an "IntermediateResults"
 * folder under the personal special folder. Saving replaces any file for that session, removing
 * deletes it, and reading returns every stored file with its session id parsed back from the file
 * name. One static lock, shared by every instance, serializes all of this file and folder access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalleZo.AndroidServices.Core.IntermediateResults
{
    public class IntermediateResultStore
    {
        /// <summary>
        /// Static, so separate store instances still exclude each other; the folder helper takes it
        /// again while a caller already holds it, which works because C# locks are reentrant on the
        /// same thread.
        /// </summary>
        private static readonly object _syncLock = new object();
        private readonly AndroidLogger _androidLogger;
        private const string IntermediateResultsFolderName = "IntermediateResults";
        private const string IntermediateResultsFileSuffix = "_IntermediateResult.dat";

        public IntermediateResultStore(AndroidLogger androidLogger)
        {
            _androidLogger = androidLogger;
        }

        public void SaveIntermediateResult(string intermediateRecognitionResult, Guid sessionId)
        {
            lock (_syncLock)
            {
                // Runs inside the lock, so the folder is created if needed before the file is
                // written.
                string filePath = CreateIntermediateResultsFilePath(sessionId);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                File.WriteAllText(filePath, intermediateRecognitionResult);
            }
        }

        public void RemoveIntermediateResult(Guid sessionId)
        {
            string filePath = CreateIntermediateResultsFilePath(sessionId);

            lock (_syncLock)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        public IEnumerable<IntermediateResult> GetStoredIntermediateRecognitionResults()
        {
            string folderPath = GetIntermediateResultsFolderPath();
            List<IntermediateResult> results = new List<IntermediateResult>();

            lock (_syncLock)
            {
                // Only files ending in the suffix are read, so other files in the folder are
                // ignored.
                string[] filesPaths = Directory.GetFiles(folderPath, "*" + IntermediateResultsFileSuffix);

                foreach (string filePath in filesPaths)
                {
                    // A name like "<guid>_IntermediateResult.dat" splits at the first underscore,
                    // and the default Guid text has hyphens but no underscores, so the first piece
                    // is the whole id; a matching file with any other prefix makes Guid.Parse
                    // throw and aborts the whole read.
                    Guid sessionId = Guid.Parse(
                        Path.GetFileName(filePath)
                            .Split("_")
                            .First());

                    string data = File.ReadAllText(filePath);
                    results.Add(new IntermediateResult(sessionId, data));
                }
            }

            // Logs only when something was found, so an empty folder stays silent.
            if (results.Count > 0)
            {
                _androidLogger.LogNotice("StoredIntermediateRecognitionResults count:" + results.Count);
            }

            return results;
        }

        private static string CreateIntermediateResultsFilePath(Guid sessionId)
        {
            string folderPath = GetIntermediateResultsFolderPath();
            // Guid concatenation uses its default hyphenated form, the same form the reader
            // parses.
            return Path.Combine(folderPath, sessionId + IntermediateResultsFileSuffix);
        }

        private static string GetIntermediateResultsFolderPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                IntermediateResultsFolderName);

            lock (_syncLock)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            return path;
        }
    }
}
