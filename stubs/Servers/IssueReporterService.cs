// Stand-in for the issue reporter (WebConsole/Addons/IssueReporterService/IssueReporterservice.svc): on-premise upload of packages into data/issuereporter.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.IssueReporter.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class IssueReporterService
    {
        private const string BasePath = "/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc";

        private readonly string _packageFolder;
        private readonly string _partsFolder;
        // The package each session (SessionId header) last asked a storage connection for.
        private readonly ConcurrentDictionary<string, string> _requestedPackages = new ConcurrentDictionary<string, string>();

        public IssueReporterService(string dataFolder)
        {
            _packageFolder = Path.Combine(dataFolder, "issuereporter");
            _partsFolder = Path.Combine(_packageFolder, "parts");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(BasePath + Definitions.GetStorageConnectionUri_v2.TrimEnd('?'), GetStorageConnectionAsync);
            app.MapPost(BasePath + Definitions.UploadPackageUri_v2.TrimEnd('?'), UploadPackageAsync);
            app.MapPost(BasePath + Definitions.FileWasSuccessfullyUploadedUri_v2, FileWasSuccessfullyUploadedAsync);
        }

        /// <summary>
        /// Packages are always stored on premise, through UploadPackage_v2 of this service.
        /// </summary>
        private Task GetStorageConnectionAsync(HttpContext context)
        {
            string fileName = GetFileName(context);
            if (fileName != null)
            {
                _requestedPackages[context.Request.Headers["SessionId"].ToString()] = fileName;
            }
            return Http.WriteAsync(context, new StorageConnectionResult
            {
                IsSuccessful = fileName != null,
                ConnectionData = fileName == null ? null : new StorageConnectionData
                {
                    ConnectionString = BasePath + Definitions.UploadPackageUri_v2 + Definitions.FileNameParameter_v2 + Uri.EscapeDataString(fileName),
                    StorageType = StorageType.OnPremise
                }
            });
        }

        /// <summary>
        /// Takes chunk "index" (1-based) of "count" of the package "packageId"; once all chunks are
        /// there they are joined, in index order, into the package file.
        /// </summary>
        private async Task UploadPackageAsync(HttpContext context)
        {
            string fileName = GetFileName(context);
            Guid packageId;
            int count, index;
            if (fileName == null || !Guid.TryParse(context.Request.Headers["packageId"], out packageId)
                || !int.TryParse(context.Request.Headers["count"], out count) || !int.TryParse(context.Request.Headers["index"], out index)
                || index < 1 || index > count)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var partsFolder = Path.Combine(_partsFolder, packageId.ToString("N"));
            Directory.CreateDirectory(partsFolder);
            using (var part = File.Create(Path.Combine(partsFolder, index.ToString())))
            {
                await context.Request.Body.CopyToAsync(part);
            }
            if (Directory.GetFiles(partsFolder).Length == count)
            {
                using (var package = File.Create(Path.Combine(_packageFolder, fileName)))
                {
                    foreach (var i in Enumerable.Range(1, count))
                    {
                        using (var part = File.OpenRead(Path.Combine(partsFolder, i.ToString())))
                        {
                            await part.CopyToAsync(package);
                        }
                    }
                }
                Directory.Delete(partsFolder, true);
            }
            await Http.WriteAsync(context, new UploadPackageResult { IsSuccessful = true });
        }

        /// <summary>
        /// Successful when the package the session asked a storage connection for is stored.
        /// </summary>
        private Task FileWasSuccessfullyUploadedAsync(HttpContext context)
        {
            string fileName;
            return Http.WriteAsync(context, new IssueReporterRequestResult
            {
                IsSuccessful = _requestedPackages.TryGetValue(context.Request.Headers["SessionId"].ToString(), out fileName) && File.Exists(Path.Combine(_packageFolder, fileName))
            });
        }

        private static string GetFileName(HttpContext context)
        {
            string fileName = context.Request.Query["fileName_v2"];
            return string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName || fileName == ".." ? null : fileName;
        }
    }
}
