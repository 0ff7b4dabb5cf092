// Stand-in for the storage manager (WebConsole/Addons/StorageManagerService/StorageManagerService.svc) with on-premise file storage under data/storage/{objectType}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.StorageManager.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class StorageManagerService
    {
        private const string BasePath = "/WebConsole/Addons/StorageManagerService/StorageManagerService.svc";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        private readonly string _storageFolder;
        private readonly ConcurrentDictionary<string, Tuple<string, string, DateTimeOffset>> _tokens = new ConcurrentDictionary<string, Tuple<string, string, DateTimeOffset>>();

        public StorageManagerService(string dataFolder)
        {
            _storageFolder = Path.Combine(dataFolder, "storage");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(BasePath + "/StorageConnection_v2", StorageConnectionAsync);
            app.MapGet(BasePath + "/FileWithToken", context => FileAsync(context, Definitions.ReadPermission, DownloadAsync));
            app.MapPut(BasePath + "/FileWithToken", context => FileAsync(context, Definitions.WritePermission, UploadAsync));
            app.MapDelete(BasePath + "/FileWithToken", context => FileAsync(context, Definitions.DeletePermission, DeleteAsync));
            app.MapGet(BasePath + "/FilesMetadataWithToken", MetadataAsync);
        }

        /// <summary>
        /// Hands out an on-premise url with a token for the object type and permissions asked for;
        /// the client fills in its own base url and the method.
        /// </summary>
        private Task StorageConnectionAsync(HttpContext context)
        {
            string objectType = context.Request.Query["objectType"];
            string permissions = context.Request.Query["permissions"];
            if (string.IsNullOrEmpty(objectType) || objectType.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || objectType.Contains(".."))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return Task.CompletedTask;
            }
            var token = Guid.NewGuid().ToString("N");
            var expiration = DateTimeOffset.UtcNow.Add(TokenLifetime);
            _tokens[token] = Tuple.Create(objectType, permissions ?? string.Empty, expiration);
            return Http.WriteAsync(context, new StorageConnectionResult
            {
                Url = Definitions.BaseUrlParameter + BasePath + Definitions.MacroMethodName + Definitions.MacroMethodParameter + "&token=" + token,
                Expiration = expiration,
                Type = StorageType.OnPremise,
                UploadRequestHeaders = new List<RequestHeader>()
            });
        }

        /// <summary>
        /// Returns the object type folder of a valid token holding the permission, or null (403).
        /// </summary>
        private string GetFolder(HttpContext context, string permission)
        {
            Tuple<string, string, DateTimeOffset> grant;
            if (!_tokens.TryGetValue(context.Request.Query["token"].ToString(), out grant) || grant.Item3 < DateTimeOffset.UtcNow
                || (permission != null && !grant.Item2.Contains(permission)))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return null;
            }
            var folder = Path.Combine(_storageFolder, grant.Item1);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private async Task FileAsync(HttpContext context, string permission, Func<HttpContext, string, Task> action)
        {
            var folder = GetFolder(context, permission);
            if (folder == null)
            {
                return;
            }
            string fileName = context.Request.Query["fileName"];
            if (string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName || fileName == "..")
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            await action(context, Path.Combine(folder, fileName));
        }

        private static async Task DownloadAsync(HttpContext context, string path)
        {
            if (!File.Exists(path))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            await context.Response.SendFileAsync(path);
        }

        private static async Task UploadAsync(HttpContext context, string path)
        {
            using (var file = File.Create(path))
            {
                await context.Request.Body.CopyToAsync(file);
            }
        }

        private static Task DeleteAsync(HttpContext context, string path)
        {
            if (!File.Exists(path))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
            }
            else
            {
                File.Delete(path);
            }
            return Task.CompletedTask;
        }

        private Task MetadataAsync(HttpContext context)
        {
            var folder = GetFolder(context, null);
            if (folder == null)
            {
                return Task.CompletedTask;
            }
            string prefix = context.Request.Query["prefix"];
            var metadatas = new DirectoryInfo(folder).GetFiles()
                .Where(x => string.IsNullOrEmpty(prefix) || x.Name.StartsWith(prefix, StringComparison.Ordinal))
                .Select(x => new BlobMetadata { Name = x.Name, Size = x.Length })
                .ToList();
            return Http.WriteAsync(context, new BlobMetadataResponse { Metadatas = metadatas });
        }
    }
}
