/*
 * Downloads a customer's fact sheet from the server into a given folder. The body first goes into
 * a file with a GUID name. That file is then renamed to the name the server returns in a response
 * header, once the name has been checked to be a bare file name. The URL-decoded printout name
 * from a second header is saved in settings under that file name. The request carries the client's
 * local time and the session id of the local authentication token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using AuthenticationManager = Ixritec.ApplicationLayer.Core.Security.AuthenticationManager;

namespace Ixritec.ApplicationLayer.FactSheet
{
    internal class FactSheetRemoteStorageService : IFactSheetRemoteStorageService
    {
        const string FactSheetFileNameKey = "FactSheetFileName";
        const string FactSheetPrintoutNameKey = "FactSheetPrintoutName";
        const string ClientDatetimeKey = "ClientDatetime";

        public async Task<IFile> DownloadFactSheetToFileAsync(IFolder folder, string customerId, CancellationToken cancellation = default(CancellationToken))
        {
            IFile result = null;
            // A fresh GUID in "D" format gives a unique temporary name until the real name is
            // known.
            IFile tempFile = await folder.CreateFileAsync(Guid.NewGuid().ToString("D"), true, cancellation).ConfigureAwait(false);
            var uri = CreateDownloadFactSheetUri(customerId);
            var headers = new Dictionary<string, string>();
            // Local time with its UTC offset appended, for example +02:00.
            headers.Add(ClientDatetimeKey, DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss zzz"));
            var downloader = new Downloader();
            var token = await new AuthenticationManager().GetLocalToken().ConfigureAwait(false);
            // Asks for the two name headers to be exposed on the response.
            var downloadResponse = await downloader.DownloadToFileAsync(tempFile, uri, token.SessionId, cancellation, headers, new List<string> { FactSheetFileNameKey, FactSheetPrintoutNameKey}).ConfigureAwait(false);
            if (downloadResponse != null)
            {
                var tempFilename = downloadResponse.Headers[FactSheetFileNameKey];
                // Checked before renaming, so that the rename target stays a plain name inside the
                // folder; a null name passes the check.
                EnsurePlainFileName(tempFilename);
                await tempFile.RenameAsync(tempFilename, true, cancellation).ConfigureAwait(false);
                result = await folder.GetFileAsync(tempFilename, cancellation).ConfigureAwait(false);
                var printOutFileName = downloadResponse.Headers[FactSheetPrintoutNameKey];
                // A missing printout name is saved as null.
                if (printOutFileName != null)
                {
                    printOutFileName = WebUtility.UrlDecode(printOutFileName);
                }
                FactSheetApplicationSettings.SavePrintoutFileName(tempFilename, printOutFileName);
            }
            return result;
        }

        private static void EnsurePlainFileName(string fileName)
        {
            // Null is allowed here and left for the caller to deal with.
            if (fileName == null)
            {
                return;
            }
            // Rejects empty, "." and "..", both slash kinds on any platform, invalid characters
            // and rooted paths; "../x.pdf", for example, fails on the '/'.
            if (fileName.Length == 0 || fileName == "." || fileName == ".." ||
                fileName.IndexOf('/') >= 0 || fileName.IndexOf('\\') >= 0 ||
                fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.IsPathRooted(fileName))
            {
                throw new InvalidDataException("The fact sheet file name returned by the server is not a valid file name.");
            }
        }

        private string CreateDownloadFactSheetUri(string customerId)
        {

            string url = ApplicationSessionContext.Instance.ServerBasePath;
            // Trailing slashes are removed so that exactly one '/' sits before WebConsole.
            url = url.TrimEnd('/');
            return $"{url}/WebConsole/AddOns/factsheet/factsheetservice.svc/getfactsheet?customerid={customerId}";
        }
    }
}
