/*
 * Implements the GetFile template function. It returns a file's bytes only when the resolved path
 * lies inside the images-and-documents folder. A path outside that folder, or a missing file, is
 * logged as a warning and yields null.
 */
using FlexCel.Report;
using System;
using System.IO;
using Ixritec.ApplicationLayer.Core.Logging;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    internal class FlexcelFileUserFunction : TFlexCelUserFunction
    {
        private readonly AppLogger _logger;

        internal FlexcelFileUserFunction(AppLogger logger)
        {
            _logger = logger;
        }
        
        public override object Evaluate(object[] parameters)
        {           
            // A non-string argument throws InvalidCastException at this cast, before any of
            // GetFile's handlers run.
            return GetFile((string)parameters[0]);
        }

        private byte[] GetFile(string filePath)
        {
            byte[] fileData = null;
            try
            {
                // Resolving first collapses segments such as "..", so the folder check compares
                // the real target. Relative paths resolve against the current directory.
                var fullPath = Path.GetFullPath(filePath);
                if (!IsInsideFolder(fullPath, ApplicationSessionContext.Instance.ImagesAndDocumentsFolder.Path))
                {
                    // Thrown to reach the handler below, which logs it; the template receives
                    // null.
                    throw new UnauthorizedAccessException("Access to the path is denied: " + filePath);
                }

                using (var memoryStream = new MemoryStream())
                {
                    using (var inputStream = new FileStream(fullPath, FileMode.Open))
                    {
                        inputStream.CopyTo(memoryStream);
                    }

                    fileData = memoryStream.ToArray();
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                // Only access-denied and file-not-found errors are caught here. Other IO errors,
                // such as DirectoryNotFoundException, propagate to the report.
                _logger.LogWarningAsync(exception.ToString()).GetAwaiter().GetResult();
            }
            catch (FileNotFoundException exception)
            {
                _logger.LogWarningAsync(exception.ToString()).GetAwaiter().GetResult();
            }
          
            return fileData;
        }

        private static bool IsInsideFolder(string fullPath, string folder)
        {
            // An empty or null folder setting falls back to the current directory.
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !baseFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                // The trailing separator prevents sibling-prefix matches. For example, a base of
                // C:\Docs becomes C:\Docs\, so C:\DocsOther\a.png fails the prefix test.
                baseFolder += Path.DirectorySeparatorChar;
            }

            // The comparison is ordinal and ignores case.
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
