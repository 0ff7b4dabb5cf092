// Stand-in for photo recognition (WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc): keeps the uploaded photos and scene/session data under data/dir/{SessionId}.
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Dir.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Servers
{
    internal class DirService
    {
        private const string BasePath = "/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc";

        private readonly string _dirFolder;

        public DirService(string dataFolder)
        {
            _dirFolder = Path.Combine(dataFolder, "dir");
        }

        public void Map(WebApplication app)
        {
            app.MapPost(BasePath + Definitions.UploadScenePhotoUri, UploadScenePhotoAsync);
            app.MapPost(BasePath + Definitions.SendSceneInfoUri, context => SaveAsync<SendSceneInfoRequest>(context, x => x.SessionId, x => "SceneInfo_" + x.SceneId));
            app.MapPost(BasePath + Definitions.SendSessionInfoUri, context => SaveAsync<SendSessionInfoRequest>(context, x => x.SessionId, x => "SessionInfo"));
            app.MapPost(BasePath + Definitions.SendMultipleScenesUri, context => SaveAsync<SendMultipleScenesRequest>(context, x => x.SessionId, x => "MultipleScenes"));
            app.MapPost(BasePath + Definitions.UploadStitchedDataUri, context => SaveAsync<RirFrontendStitchData>(context, x => x.SessionId, x => "StitchedData"));
            app.MapPost(BasePath + Definitions.GetMonitoringUri, context => GetResultAsync<MonitoringRequest>(context, x => x.SessionId, "Monitoring"));
            app.MapPost(BasePath + Definitions.GetIntermediateRecognitionResultsUri, context => GetResultAsync<RirIntermediateRecognitionDataRequest>(context, x => x.SessionId, "IntermediateResults"));
        }

        /// <summary>
        /// Multipart body: the request (XmlSerializer text) and the photo bytes; the photo is kept
        /// as {SessionId}/photos/{PhotoId}.{extension}.
        /// </summary>
        private async Task UploadScenePhotoAsync(HttpContext context)
        {
            var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(context.Request.ContentType).Boundary).Value;
            var reader = new MultipartReader(boundary, context.Request.Body);
            UploadScenePhotoRequest request = null;
            var photo = new MemoryStream();
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync()) != null)
            {
                var name = ContentDispositionHeaderValue.Parse(section.ContentDisposition).Name.Value;
                if (name == Definitions.UploadScenePhotoPartNameData)
                {
                    request = UploadScenePhotoRequest.Deserialize(await new StreamReader(section.Body).ReadToEndAsync());
                }
                else if (name == Definitions.UploadScenePhotoPartNameFile)
                {
                    await section.Body.CopyToAsync(photo);
                }
            }
            if (request == null || photo.Length == 0)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var folder = Path.Combine(GetSessionFolder(request.SessionId), "photos");
            Directory.CreateDirectory(folder);
            await File.WriteAllBytesAsync(Path.Combine(folder, request.PhotoId + "." + request.PhotoExtension.ToString().ToLowerInvariant()), photo.ToArray());
            await Http.WriteAsync(context, true);
        }

        /// <summary>
        /// Reads the request as its contract (a body that is no such contract is refused) and keeps
        /// it as {SessionId}/{name}.xml.
        /// </summary>
        private async Task SaveAsync<T>(HttpContext context, Func<T, Guid> sessionId, Func<T, string> name)
        {
            var body = await Http.ReadBodyAsync(context);
            T request;
            try
            {
                request = Http.Deserialize<T>(body);
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var folder = GetSessionFolder(sessionId(request));
            Directory.CreateDirectory(folder);
            await File.WriteAllBytesAsync(Path.Combine(folder, name(request) + ".xml"), body.ToArray());
            await Http.WriteAsync(context, true);
        }

        /// <summary>
        /// Recognition is not done here: the result is the file {SessionId}/{name}.xml (a
        /// MonitoringResponse or RirIntermediateRecognitionDataResult) when one was placed there,
        /// otherwise 404.
        /// </summary>
        private async Task GetResultAsync<T>(HttpContext context, Func<T, Guid> sessionId, string name)
        {
            var request = Http.Deserialize<T>(await Http.ReadBodyAsync(context));
            var path = Path.Combine(GetSessionFolder(sessionId(request)), name + ".xml");
            if (!File.Exists(path))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.ContentType = "text/xml";
            await context.Response.SendFileAsync(path);
        }

        private string GetSessionFolder(Guid sessionId)
        {
            return Path.Combine(_dirFolder, sessionId.ToString());
        }
    }
}
