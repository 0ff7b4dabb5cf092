// Stand-in for the sales-folder side of the storage manager: the sales folder client posts to its FileWithToken link, a chunked body to upload and a form body with the file name to delete.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal static class SalesFolderStorage
    {
        private const string FileWithTokenPath = "/WebConsole/Addons/StorageManagerService/StorageManagerService.svc/FileWithToken";

        /// <summary>
        /// Turns a POST on FileWithToken into the PUT (upload) or DELETE it stands for, before the
        /// routes are matched; the token's permission (w or d) is then checked by the storage manager.
        /// </summary>
        public static void Map(WebApplication app)
        {
            app.Use((context, next) =>
            {
                if (HttpMethods.IsPost(context.Request.Method) && context.Request.Path.Equals(FileWithTokenPath, StringComparison.OrdinalIgnoreCase))
                {
                    context.Request.Method = context.Request.HasFormContentType ? HttpMethods.Delete : HttpMethods.Put;
                }
                return next(context);
            });
            app.UseRouting();
        }
    }
}
