// Stand-in helpers: DataContract XML bodies as the clients' NetworkDataSerializer writes them.
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal static class Http
    {
        public static async Task<MemoryStream> ReadBodyAsync(HttpContext context)
        {
            var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            body.Position = 0;
            return body;
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        public static Task WriteAsync<T>(HttpContext context, T data)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(T)).WriteObject(stream, data);
            context.Response.ContentType = "text/xml";
            return context.Response.Body.WriteAsync(stream.ToArray()).AsTask();
        }
    }
}
