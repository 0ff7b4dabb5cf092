/*
 * Returns a temporary copy of a customer's fact sheet. A fresh local copy is used when there is
 * one; otherwise, unless authentication is offline, the last stored copy is loaded as a fallback
 * and, when the network is available, a new copy is downloaded, stored locally and returned. Every
 * returned file lives in the local storage temp folder and may be renamed to a printout name. A
 * separate check reads the fact sheet lifetime setting to test whether the configuration is valid.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.BusinessLayer.FactSheetConfiguration;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;

namespace Ixritec.ApplicationLayer.FactSheet
{
    public class FactSheetService
    {
        private readonly IFactSheetLocalStorageService _localStorageService;
        private readonly IFactSheetRemoteStorageService _remoteStorageService;

        /// <summary>
        /// Uses the default local and remote storage implementations; the internal constructor lets
        /// other implementations be passed in.
        /// </summary>
        public FactSheetService()
            : this(new FactSheetLocalStorageService(), new FactSheetRemoteStorageService())
        { }

        internal FactSheetService(IFactSheetLocalStorageService localStorageService, IFactSheetRemoteStorageService remoteStorageService)
        {
            _localStorageService = localStorageService;
            _remoteStorageService = remoteStorageService;
        }

        public async Task<FactSheetResult> GetFactSheetForCustomerAsync(string customerId, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            var result = new FactSheetResult();

            // A fresh local sheet skips the network entirely, so NetworkStatus and the fallback
            // field are left unset on this path.
            if (await _localStorageService.IsFactSheetFreshAsync(customerId, cancellationToken))
            {
                var localFile = await _localStorageService.GetFactSheetAsync(customerId, cancellationToken);
                var temporaryFile = await _localStorageService.CopyToTempFolderAsync(localFile, cancellationToken);
                temporaryFile = await RenameToPrintoutNameIfExist(temporaryFile, cancellationToken);

                result.FactSheet = temporaryFile;
            }
            else
            {
                try
                {
					// In offline authentication mode the result is returned with no fact sheet and
					// no network status.
					if (ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
					{
						result.IsAuthenticationOfflineMode = true;
						return result;
					}
					// Set before any network check, so the status stays NotAvailable when the
					// network check fails or the fallback load throws.
					result.NetworkStatus = NetworkStatus.NotAvailable;
					// The fallback is loaded first so that a failed download still has a stored
					// copy to use.
					await SetLastAccessibleFactSheetToResult(customerId, result, cancellationToken);

                    if (NetworkConnectivityRepository.GetIsNetworkAvailable())
                    {
                        result.NetworkStatus = NetworkStatus.Available;
                        await SetCurrentFactSheetToResult(customerId, result, cancellationToken);
                        // Cleared once the online path finishes; FactSheet may still hold the same
                        // file if the download fell back to it.
                        result.LastAccessibleFactSheet = null;
                    }
                }
                catch (NetworkCommunicationException networkCommunicationException)
                {
                    // A network exception is captured in the result rather than rethrown, keeping
                    // whatever status and fallback were already set.
                    result.NetworkError = networkCommunicationException;
                }
            }

            return result;
        }

        public async Task<bool> GetIsFactSheetConfigurationValidAsync()
        {
            FactSheetException exception = null;

            // Only a FactSheetException from reading the lifetime is caught and counts as invalid;
            // any other exception propagates to the caller.
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {                    
                    var _ = FactSheetConfiguration.Instance.FactSheetLifeTime;
                }
                catch (FactSheetException factSheetException)
                {
                    exception = factSheetException;
                }
            });

            if (exception != null)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"Fact sheet configuration error {exception.Error}:");
            }

            return exception == null;
        }

        private async Task SetCurrentFactSheetToResult(string customerId, FactSheetResult result, System.Threading.CancellationToken cancellationToken)
        {
            IFile temporaryFile = null;
            bool temporaryFileExist = false;
            try
            {
                // Downloads into the local storage temp folder, the same folder that printout
                // renames later look in.
                temporaryFile = await _remoteStorageService.DownloadFactSheetToFileAsync(_localStorageService.TempFolder, customerId, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                // On access denial, temporaryFile stays null, so the null branch below assigns the
                // same fallback again.
                temporaryFileExist = true;
                result.FactSheet = result.LastAccessibleFactSheet;
            }

            if (temporaryFile == null)
            {
                result.FactSheet = result.LastAccessibleFactSheet;
            }
            else if (!temporaryFileExist)
            {
                // The download is saved as the new local copy before it is renamed, so the stored
                // copy is taken from the file under its downloaded name.
                await _localStorageService.SaveNewFactSheetAsync(customerId, temporaryFile, cancellationToken);
                temporaryFile = await RenameToPrintoutNameIfExist(temporaryFile, cancellationToken);
                result.FactSheet = temporaryFile;
            }
        }

        private async Task SetLastAccessibleFactSheetToResult(string customerId, FactSheetResult result, System.Threading.CancellationToken cancellationToken)
        {
            var localFile = await _localStorageService.GetFactSheetAsync(customerId, cancellationToken);

            // With no stored copy, LastAccessibleFactSheet stays null, and a failed download then
            // leaves FactSheet null as well.
            if (localFile != null)
            {
                var temporaryFile = await _localStorageService.CopyToTempFolderAsync(localFile, cancellationToken);
                temporaryFile = await RenameToPrintoutNameIfExist(temporaryFile, cancellationToken);
                result.LastAccessibleFactSheet = temporaryFile;
            }
        }

        private async Task<IFile> RenameToPrintoutNameIfExist(IFile temporaryFile, System.Threading.CancellationToken cancellationToken)
        {
            var printoutName = FactSheetApplicationSettings.GetPrintoutFileName(temporaryFile.Name);

            if (!string.IsNullOrWhiteSpace(printoutName))
            {
                var normalizedLength = Path.GetFileNameWithoutExtension(printoutName);
                // Only the name part is capped: a 130-character name keeps its first 120
                // characters and then gets its extension back.
                if (normalizedLength.Length > 120)
                    normalizedLength = normalizedLength.Substring(0, 120);
                var normalizedFileName = normalizedLength + Path.GetExtension(printoutName);

                // The comparison ignores case, so a name that differs only in letter case is not
                // renamed.
                if (!string.Equals(normalizedFileName, temporaryFile.Name, StringComparison.OrdinalIgnoreCase))
                {
                    await temporaryFile.RenameAsync(normalizedFileName, true, cancellationToken);
                    // The file is looked up again by its new name in the temp folder, and that
                    // handle is returned.
                    temporaryFile = await _localStorageService.TempFolder.TryGetFileAsync(normalizedFileName, cancellationToken);
                }
            }

            return temporaryFile;
        }
    }
}
