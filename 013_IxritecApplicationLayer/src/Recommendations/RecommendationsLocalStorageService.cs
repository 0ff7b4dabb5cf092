/*
 * Manages recommendation documents in a "Recommendations" folder under the session's working
 * folder. Each entry method first makes sure the root folder exists, creating and caching it
 * lazily, and then looks up, creates or deletes files in it. A document is matched to a
 * recommendation by file name: the recommendation's internal id, a dot, then an extension.
 */
using System;
using DalleZo.Core.Interfaces.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Recommendations
{
    internal class RecommendationsLocalStorageService
    {
        const string RecommendationsRootFolderName = "Recommendations";

        readonly IFolder _localFolder;

        /// <summary>
        /// Null until first use and reset to null after the whole folder is deleted, so the next
        /// call creates it again.
        /// </summary>
        IFolder _rootFolder;


        internal RecommendationsLocalStorageService()
        {
            ApplicationSessionContext applicationSessionContext = ApplicationSessionContext.Instance;

            _localFolder = applicationSessionContext.WorkingFolder;
        }

        internal async Task<IFile> GetDocumentAsync(Recommendation recommendation, CancellationToken cancellationToken = default)
        {
            IFile file = null;

            await CreateRootFolderIfNotExists(cancellationToken);

            // Looks up the file only when the root folder is available; otherwise null is
            // returned.
            if (_rootFolder != null)
            {
                file = await GetFileAsync(recommendation.RecommendationBl.RecommendationInternalId.ToString(), cancellationToken);
            }

            return file;
        }

        internal async Task RemoveAllDocumentsAsync(CancellationToken cancellationToken = default)
        {
            await CreateRootFolderIfNotExists(cancellationToken);

            try
            {
                await _rootFolder.DeleteAsync(cancellationToken);
                // Clearing the cache makes the next call create the folder again instead of
                // reusing the deleted one.
                _rootFolder = null;
            }
            catch (Exception)
            {
                // delete failed. Folder does not exists or something else went wrong.
            }
        }

        /// <summary>
        /// Keeps files whose name part before the first dot is in the given set and deletes the
        /// rest; for example "42.pdf" stays when the set holds "42". A failed delete is skipped and
        /// the loop moves on.
        /// </summary>
        internal async Task RemoveNotExistingDocumentsAsync(HashSet<string> existingRecommendations, CancellationToken cancellationToken = default)
        {
            await CreateRootFolderIfNotExists(cancellationToken);

            foreach (IFile fileToDelete in await _rootFolder.GetFilesAsync(cancellationToken))
            {
                try
                {
                    if (!existingRecommendations.Contains(fileToDelete.Name.Split('.')[0]))
                    {
                        await fileToDelete.DeleteAsync(cancellationToken);
                    }
                }
                catch (Exception)
                {
                    // delete failed. Document does not exists or something else went wrong.
                }
            }
        }


        /// <summary>
        /// Creates a file named with a new GUID and no extension, so no id lookup ever matches it,
        /// and RemoveNotExistingDocumentsAsync deletes it unless the set holds that GUID.
        /// </summary>
        internal async Task<IFile> GetTemporaryFileForDownload(CancellationToken cancellationToken = default)
        {
            await CreateRootFolderIfNotExists(cancellationToken);

            return await _rootFolder.CreateFileAsync(Guid.NewGuid().ToString(), true, cancellationToken);
        }

        internal async Task<bool> GetIfDocumentExistsAsync(string recommendationInternalId, CancellationToken cancellationToken = default)
        {
            await CreateRootFolderIfNotExists(cancellationToken);

            return (await GetFileAsync(recommendationInternalId, cancellationToken)) != null;

        }

        async Task CreateRootFolderIfNotExists(CancellationToken cancellationToken)
        {
            if (_rootFolder == null)
            {
                _rootFolder = await _localFolder.CreateFolderAsync(RecommendationsRootFolderName, cancellationToken);
            }
        }


        async Task<IFile> GetFileAsync(string fileName, CancellationToken cancellationToken)
        {
            await CreateRootFolderIfNotExists(cancellationToken);

            // The dot in the prefix keeps id 12 from matching "123.pdf"; when several files match,
            // the first one listed is returned.
            return (await _rootFolder.GetFilesAsync(cancellationToken)).FirstOrDefault(x => x.Name.StartsWith(fileName + "."));
        }
    }
}
