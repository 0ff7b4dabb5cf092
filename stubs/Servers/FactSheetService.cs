// Stand-in for the fact sheet service (WebConsole/AddOns/factsheet/factsheetservice.svc/getfactsheet): serves the customer's fact sheet from data/factsheets/{customerId}/.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class FactSheetService
    {
        private const string GetFactSheetPath = "/WebConsole/AddOns/factsheet/factsheetservice.svc/getfactsheet";

        private readonly string _dataFolder;
        private readonly string _factSheetsFolder;

        public FactSheetService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _factSheetsFolder = Path.Combine(dataFolder, "factsheets");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(GetFactSheetPath, GetFactSheetAsync);
        }

        /// <summary>
        /// The newest file of the customer's folder; FactSheetFileName names it by customer and
        /// version ({customerId}_{yyyyMMddHHmmss}{extension}), FactSheetPrintoutName (URL-encoded)
        /// is its own name. 404 when the customer has none.
        /// </summary>
        private async Task GetFactSheetAsync(HttpContext context)
        {
            string customerId = context.Request.Query["customerid"];
            if (DataFiles.GetSession(_dataFolder, context) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            var folder = Path.Combine(_factSheetsFolder, customerId ?? string.Empty);
            if (string.IsNullOrEmpty(customerId) || customerId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || customerId.Contains("..") || !Directory.Exists(folder))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            var file = new DirectoryInfo(folder).GetFiles().OrderByDescending(x => x.LastWriteTimeUtc).FirstOrDefault();
            if (file == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.Headers["FactSheetFileName"] = customerId + "_" + file.LastWriteTimeUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + file.Extension;
            context.Response.Headers["FactSheetPrintoutName"] = WebUtility.UrlEncode(file.Name);
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = file.Length;
            await context.Response.SendFileAsync(file.FullName);
        }
    }
}
